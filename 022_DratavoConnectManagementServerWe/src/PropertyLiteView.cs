/*
 * Lightweight id/value pair for a state property. It adds a non-serialized ProfilePropertyId
 * derived from the id.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

#nullable enable

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class PropertyLiteView
    {
        public PropertyLiteView()
        {
        }

        public PropertyLiteView(string id, string value)
        {
            Id = id;
            Value = value;
        }

        /// <summary>
        /// Copies only Id and Value from the StateProperty and ignores any other members.
        /// </summary>
        public PropertyLiteView(StateProperty property)
        {
            Id = property.Id;
            Value = property.Value;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        [JsonPropertyName("value")]
        public string? Value { get; set; }

        /// <summary>
        /// Excluded from both serializers and recomputed on every access. An Id with no '[' is
        /// returned unchanged, and otherwise it goes through
        /// RemoveNumericalCharactersBetweenSquareBrackets. A null Id throws on Contains.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string? ProfilePropertyId => Id.Contains('[') ? Id.RemoveNumericalCharactersBetweenSquareBrackets() : Id;

        public override string ToString()
        {
            return $"PropertyLiteView {Id} = {Value}";
        }
    }
}
