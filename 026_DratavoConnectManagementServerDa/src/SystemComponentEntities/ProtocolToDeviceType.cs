namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Navigation class to represent a one-to-many relationship between <see cref="DeviceType"/> and <see cref="ProtocolDefinition"/>.
/// </summary>
public class ProtocolToDeviceType : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// The protocol reference id.
    /// </summary>
    public int ProtocolId { get; set; }

    /// <summary>
    /// The Device Type reference id.
    /// </summary>
    public int DeviceTypeId { get; set; }

    /// <summary>
    /// Navigation to the protocol instance.
    /// </summary>
    public virtual ProtocolDefinition Protocol { get; set; }
}
