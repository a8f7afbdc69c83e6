/*
 * Carries one device's response as an action result item: its id, internal id, name and type; its
 * protocol adapter, definition and instance; and its updated state, both in full and in an
 * optional lite form.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class DeviceResponseResultItem : ActionResultItem
{
    public int DeviceId { get; set; }

    public string? DeviceIdInternal { get; set; }

    public string? DeviceName { get; set; }

    public DeviceType DeviceType { get; set; }

    public ProtocolAdapter DeviceProtocolAdapter { get; set; }

    public ProtocolDefinition DeviceProtocol { get; set; }

    public ProtocolInstance DeviceProtocolInstance { get; set; }

    public State UpdatedStateFull { get; set; }

    public StateLite? StateLite { get; set; }
}
