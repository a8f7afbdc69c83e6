namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represents the Protocol Instance entity.
/// </summary>
public class ProtocolInstance : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// ProtocolInstance Name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// IP address of the machine hosting the protocol instance.
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// The ProtocolToProtocolAdapter reference Id.
    /// </summary>
    public int? ProtocolToProtocolAdapterId { get; set; }

    /// <summary>
    /// Navigation property to the ProtocolToProtocolAdapter entity.
    /// </summary>
    public virtual ProtocolToProtocolAdapter ProtocolToProtocolAdapter { get; set; }

    /// <summary>
    /// Settings for Register API.
    /// </summary>
    public string RegisterAPISettingsJson { get; set; }

    /// <summary>
    /// Connection state of protocol instance.
    /// </summary>
    public bool IsConnected { get; set; }
}
