/*
 * Abstract base for cluster settings that carry a component id, a role and a last update time,
 * serialized to JSON with shared default options. Keyed reads reach the typed properties and then
 * the base additional items, but keyed writes are always refused. Derived settings therefore
 * change only through their typed properties.
 */
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

public abstract class BaseClusterSettingsNG : BaseParserObject
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// Parameterless constructor for JSON deserialization; it leaves LastUpdateTimeUtc at its
    /// default, while the other constructor stamps the current time.
    /// </summary>
    [JsonConstructor]
    protected BaseClusterSettingsNG()
    {
    }
    protected BaseClusterSettingsNG(string clusterPaComponentId, ClusterPaRole clusterRole)
    {
        ClusterPaComponentId = clusterPaComponentId;
        ClusterRole = clusterRole;
        LastUpdateTimeUtc = DateTimeOffset.UtcNow;
    }
    
    public override string ParserObjectName => "ClusterSettings";
    [JsonPropertyName("ClusterPaComponentId")]
    public string ClusterPaComponentId { get; set; } = null!;
    [JsonPropertyName("ClusterRole")]
    public ClusterPaRole ClusterRole { get; set; }
    [JsonPropertyName("LastUpdateTimeUtc")]
    public DateTimeOffset LastUpdateTimeUtc { get; set; }
    
    /// <summary>
    /// Hides the protected base property and returns the same dictionary instance publicly, so
    /// callers can add or read extra items directly.
    /// </summary>
    public new ConcurrentDictionary<string, object> AdditionalItems => base.AdditionalItems;

    public override object? GetObjectValue(string key)
    {
        return key switch
               {
                   nameof(ClusterPaComponentId) => ClusterPaComponentId,
                   nameof(ClusterRole) => ClusterRole,
                   nameof(LastUpdateTimeUtc) => LastUpdateTimeUtc,
                   _ => base.GetObjectValue(key)
               };
    }

    public override bool TrySetValue(string key, string? value, bool canAddNewItem = true)
    {
        // Cannot set not strongly-typed values.
        return false;
    }

    /// <summary>
    /// Returns the JSON text of the whole object using the shared default options.
    /// </summary>
    public string Serialize()
    {
        // The runtime type is used, so properties declared only on derived types are written too.
        return JsonSerializer.Serialize(this, GetType(), JsonSerializerOptions);
    }
}
