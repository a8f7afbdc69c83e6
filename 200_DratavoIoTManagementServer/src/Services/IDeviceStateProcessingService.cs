/*
 * Declares conversion of a StateLite device state into a sequence of PropertyLiteView entries.
 */
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IDeviceStateProcessingService
{
    IEnumerable<PropertyLiteView> GetPropertyLiteViewsFromState(StateLite stateLite);
}
