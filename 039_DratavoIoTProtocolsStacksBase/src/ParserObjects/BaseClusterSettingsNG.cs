/*
 * Base for cluster settings that are written to JSON with shared options, where derived types add
 * properties and the runtime type decides what is written. Values can be read by key, but none can
 * be set by key.
 */
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

public abstract class BaseClusterSettingsNG : BaseParserObject
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    [JsonConstructor]
    protected BaseClusterSettingsNG()
    {
    }

    /// <summary>
    /// Stamps LastUpdateTimeUtc with the current UTC time. The parameterless constructor used for
    /// JSON leaves it at its default unless the JSON supplies it.
    /// </summary>
    protected BaseClusterSettingsNG(string clusterPaComponentId, ClusterPaRole clusterRole)
    {
        ClusterPaComponentId = clusterPaComponentId;
        ClusterRole = clusterRole;
        LastUpdateTimeUtc = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Every derived settings type reports this same name.
    /// </summary>
    public override string ParserObjectName => "ClusterSettings";

    [JsonPropertyName("ClusterPaComponentId")]
    public string ClusterPaComponentId { get; set; }

    [JsonPropertyName("ClusterRole")]
    public ClusterPaRole ClusterRole { get; set; }

    [JsonPropertyName("LastUpdateTimeUtc")]
    public DateTimeOffset LastUpdateTimeUtc { get; set; }

    /// <summary>
    /// Hides the base member to expose the same dictionary publicly, so callers can read and change
    /// extra items directly.
    /// </summary>
    public new ConcurrentDictionary<string, object?> AdditionalItems => base.AdditionalItems;

    public override object GetObjectValue(string key)
    {
        return key switch
        {
            null => null,
            nameof(ClusterPaComponentId) => ClusterPaComponentId,
            nameof(ClusterRole) => ClusterRole,
            nameof(LastUpdateTimeUtc) => LastUpdateTimeUtc,
            _ => base.GetObjectValue(key)
        };
    }

    public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
    {
        // No fields can be set through this method
        return false;
    }

    public string Serialize()
    {
        // Serializes with the shared default options. The runtime type is used, so properties
        // declared only on derived types are written as well.
        return JsonSerializer.Serialize(this, GetType(), JsonSerializerOptions);
    }
}
