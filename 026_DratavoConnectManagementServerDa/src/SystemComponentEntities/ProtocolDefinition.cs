namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represents the protocol definition entity.
/// </summary>
public class ProtocolDefinition : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// Protocol unique identification.
    /// </summary>
    public string InternalId { get; set; }

    /// <summary>
    /// Protocol name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Protocol profile representation settings.
    /// </summary>
    public string ProtocolProfile { get; set; }

    /// <summary>
    /// Protocol adapter definition settings.
    /// </summary>
    public string ProtocolAdapterDef { get; set; }

    /// <summary>
    /// The settings for Register API.
    /// This settings will be used by Management Server to publish messages by using specified delegate.
    /// </summary>
    public string RegisterAPISettingsJson { get; set; }

    /// <summary>
    /// Represents the flag if protocol's <see cref="Connect.RegisterAPISettings"/> should be used during PA's initialization.
    /// </summary>
    public bool IsInitializedByDefault { get; set; }
}
