/*
 * Declares intake of device state updates that come with action responses, and the lists of
 * property names collected for each rule id.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.DataCollection;

public interface IDataCollectionService
{
    void IncomingDeviceStateUpdate(int deviceId, ActionResponse actionResponse, StateLite stateLite);
    void SetCollectedProperties(int ruleId, List<string> props);
}
