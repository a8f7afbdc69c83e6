/*
 * Holds a minimum and maximum bound as strings, not numbers, under identical JSON names for both
 * System.Text.Json and Newtonsoft.Json.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Data
{
    public sealed class Range : SemanticEngine.Parser.IRange
    {
        [JsonPropertyName("maxValue")]
        [JsonProperty("maxValue")]
        public string MaxValue { get; set; }
        [JsonPropertyName("minValue")]
        [JsonProperty("minValue")]
        public string MinValue { get; set; }
    }
}
