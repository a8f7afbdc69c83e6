/*
 * Holds enum values and their labels as two string lists, with identical JSON names for
 * System.Text.Json and Newtonsoft.Json; both lists start empty and are settable only at
 * initialization.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Data
{
    public sealed class Enum : SemanticEngine.Parser.IEnum
    {
        [JsonPropertyName("values")]
        [JsonProperty("values")]
        public List<string> Values { get; init; } = new List<string>();
        [JsonPropertyName("labels")]
        [JsonProperty("labels")]
        public List<string> Labels { get; init; } = new List<string>();
    }
}
