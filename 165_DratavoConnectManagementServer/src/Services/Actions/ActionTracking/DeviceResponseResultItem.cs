/*
 * Mutable bag item describing one responding device: its id, internal id, name and type, its
 * protocol adapter, definition and instance, and its full updated state and lite state.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

public class DeviceResponseResultItem : IActionContextBagItem
{
    public int DeviceId { get; set; }
    public string DeviceIdInternal { get; set; }
    public string DeviceName { get; set; }
    public DeviceType DeviceType { get; set; }
    public ProtocolAdapter DeviceProtocolAdapter { get; set; }
    public ProtocolDefinition DeviceProtocol { get; set; }
    public ProtocolInstance DeviceProtocolInstance { get; set; }
    public State UpdatedStateFull { get; set; }
    public StateLite StateLite { get; set; }
}
