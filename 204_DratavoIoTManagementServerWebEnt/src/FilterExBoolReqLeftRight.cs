using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// The foundational class for all FilterEx expressions of the form left OP right,
/// where both sides are boolean FilterEx elements.
/// </summary>
public class FilterExBoolReqLeftRight : FilterExBoolBase
{
    /// <summary>
    /// Used by And and Or. Both sides must be boolean nodes, and either may be null after
    /// deserialization.
    /// </summary>
    public FilterExBoolReqLeftRight()
    {
    }

    [JsonProperty("left")]
    [JsonPropertyName("left")]
    public FilterExBoolBase Left { get; set; }

    [JsonProperty("right")]
    [JsonPropertyName("right")]
    public FilterExBoolBase Right { get; set; }
}
