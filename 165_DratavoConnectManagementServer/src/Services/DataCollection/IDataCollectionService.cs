/*
 * Declares a contract that takes device state updates with their action response and records the
 * properties each rule collects.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public interface IDataCollectionService
{
    void IncomingDeviceStateUpdate(int deviceId, ActionResponse actionResponse, StateLite stateLite);
    
    void SetCollectedProperties(int ruleId, List<string> props);
}
