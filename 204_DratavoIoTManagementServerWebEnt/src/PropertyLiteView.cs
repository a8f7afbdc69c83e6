/*
 * Pairs a state property id with its string value, built from raw strings or from a StateProperty.
 * ProfilePropertyId derives the id with bracketed numeric indexes removed.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.WebEntities.Pagination;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class PropertyLiteView
    {
        public PropertyLiteView() { }

        public PropertyLiteView(string id, string value)
        {
            Id = id;
            Value = value;
        }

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
        public string Value { get; set; }

        /// <summary>
        /// Ignored by both serializers, so it never appears in JSON and is recomputed on every
        /// read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string ProfilePropertyId
        {
            // Ids without '[' are returned unchanged and skip the helper; a null Id throws at
            // Contains.
            get
            {
                // this removes "[...]" formatted indexes from the string
                return Id.Contains('[') ? Id.RemoveNumericalCharactersBetweenSquareBrackets() : Id;
            }
        }

        /// <summary>
        /// For example, an Id of power and a Value of 5 give "PropertyLiteView power = 5".
        /// </summary>
        public override string ToString() => $"PropertyLiteView {Id} = {Value}";
    }
}
