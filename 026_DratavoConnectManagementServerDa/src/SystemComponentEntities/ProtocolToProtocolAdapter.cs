namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Navigation class to represent a one-to-many relationship between 
/// <see cref="ProtocolAdapter"/> and <see cref="ProtocolDefinition"/>.
/// </summary>
public class ProtocolToProtocolAdapter : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// The protocol reference id.
    /// </summary>
    public int ProtocolId { get; set; }

    /// <summary>
    /// The Protocol Adapter reference id.
    /// </summary>
    public int ProtocolAdapterId { get; set; }

    /// <summary>
    /// Navigation to the protocol instance.
    /// </summary>
    public virtual ProtocolDefinition Protocol { get; set; }

    /// <summary>
    /// Navigation to the ProtocolAdapter instance.
    /// </summary>
    public virtual ProtocolAdapter ProtocolAdapter { get; set; }

    /// <summary>
    /// Determines whether the protocol is initialized at the specified Protocol Adapter.
    /// </summary>
    public bool IsInitialized { get; set; }
}
