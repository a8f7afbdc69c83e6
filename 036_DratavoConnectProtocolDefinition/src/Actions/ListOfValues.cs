/*
 * Wraps an action input's allowed string values under the JSON key "value"; the list starts empty
 * and can only be replaced during initialization.
 */
using System.Collections.Generic;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Actions
{
    public sealed class ListOfValues : SemanticEngine.Parser.IListOfValues
    {
        [JsonPropertyName("value")]
        public List<string> Value { get; init; } = new List<string>();
    }
}
