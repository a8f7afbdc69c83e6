namespace Dratavo.Connect.ManagementServer.Services;

using Dratavo.Connect.ProtocolDefinitions.Models.State;
using WebEntities;

public interface IDeviceStateProcessingService
{
    /// <summary>
    /// Returns list of PropertyLiteView views that represents state.
    /// </summary>
    public IEnumerable<PropertyLiteView> GetPropertyLiteViewsFromState(StateLite stateLite);
}
