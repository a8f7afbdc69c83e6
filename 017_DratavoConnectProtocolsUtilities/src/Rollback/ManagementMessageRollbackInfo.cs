using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Rollback;

/// <summary>
/// Pairs a rollback operation with an untyped payload that serializes to JSON alongside it.
/// </summary>
public class ManagementMessageRollbackInfo
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// Parameterless constructor used by System.Text.Json when reading this type back.
    /// </summary>
    [JsonConstructor]
    public ManagementMessageRollbackInfo() {}

    public ManagementMessageRollbackInfo(RollbackOperation rollbackOperation, object rollbackInfo)
    {
        RollbackOperation = rollbackOperation;
        RollbackInfo = rollbackInfo;
    }

    public RollbackOperation RollbackOperation { get; set; }

    public object? RollbackInfo { get; set; }

    public T? GetRollbackInfoAsType<T>()
    {
        // A direct type match is returned as is; after a JSON round trip the value is a JsonNode
        // or JsonElement and is converted. Null or any other type gives the default of T.
        return RollbackInfo switch
        {
            T typedRollbackInfo => typedRollbackInfo,
            JsonNode node => node.Deserialize<T>(JsonSerializerOptions),
            JsonElement element => element.Deserialize<T>(JsonSerializerOptions),
            _ => default
        };
    }

    public string Serialize()
    {
        return JsonSerializer.Serialize(this, JsonSerializerOptions);
    }
}
