using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// A foundational class for all FilterEx expressions where the right side must be a range on a scalar type.
/// </summary>
public class FilterExBoolRangeLeftRight<T> : FilterExBoolBase
    where T : FilterExValue
{
    /// <summary>
    /// The left side is always an identifier and the right a range of T, such as a datetime range
    /// for a between test.
    /// </summary>
    public FilterExBoolRangeLeftRight()
    {
    }

    [JsonProperty("left")]
    [JsonPropertyName("left")]
    public FilterExIdentifier Left { get; set; }

    [JsonProperty("right")]
    [JsonPropertyName("right")]
    public FilterExRangeLiteral<T> Right { get; set; }
}

/// <summary>
/// The foundational class for all FilterEx expressions of the form left OP right,
/// where both sides might be any kind of FilterExValue.
/// </summary>
public class FilterExBoolLeftRight : FilterExBoolBase
{
    /// <summary>
    /// Both sides may be any value, identifier or literal, so comparing two literals is also
    /// accepted.
    /// </summary>
    public FilterExBoolLeftRight()
    {
    }

    [JsonProperty("left")]
    [JsonPropertyName("left")]
    public FilterExValue Left { get; set; }

    [JsonProperty("right")]
    [JsonPropertyName("right")]
    public FilterExValue Right { get; set; }
}
