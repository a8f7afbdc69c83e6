using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// The foundational class for operations that are specific to strings, where the left hand side
/// is an Identifier and the right hand side is a String literal.
/// </summary>
public class FilterExBoolStrLeftRight : FilterExBoolBase
{
    /// <summary>
    /// Used by starts-with, ends-with and contains, which take a field name on the left and a
    /// string literal on the right.
    /// </summary>
    public FilterExBoolStrLeftRight()
    {
    }

    [JsonProperty("left")]
    [JsonPropertyName("left")]
    public FilterExIdentifier Left { get; set; }

    [JsonProperty("right")]
    [JsonPropertyName("right")]
    public FilterExStringLiteral Right { get; set; }
}
