/*
 * Describes one topic, mapped to short JSON names for both Newtonsoft.Json and System.Text.Json so
 * that either serializer gives the same field names. The using alias makes JsonIgnore refer to the
 * System.Text.Json attribute, because both libraries define an attribute with that name.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace Dratavo.XTSocket.Transform.Models
{
    public record TopicList
    {
        /// <summary>
        /// Each property has a name attribute for each library, plus a rule that omits it when
        /// null: NullValueHandling.Ignore for Newtonsoft and WhenWritingNull for System.Text.Json.
        /// </summary>
        [JsonProperty("msg", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("msg")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Message { get; set; }

        [JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("key")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Key { get; set; }

        /// <summary>
        /// Unlike the other properties, this one sets no NullValueHandling. Under default settings,
        /// Newtonsoft writes a null DataType as "dTyp": null, while System.Text.Json leaves it out.
        /// </summary>
        [JsonProperty("dTyp")]
        [JsonPropertyName("dTyp")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? DataType { get; set; }

        [JsonProperty("dispUnits", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("dispUnits")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? DispUnits { get; set; }

        [JsonProperty("disp", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("disp")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Displayable { get; set; }

        /// <summary>
        /// The elements are typed as object, so ranges of any JSON shape are accepted, and
        /// System.Text.Json reads each element as a JsonElement.
        /// </summary>
        [JsonProperty("ranges", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("ranges")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<object>? Ranges { get; set; }

        [JsonProperty("fr", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("fr")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Frequency { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value fits, such as a number or a nested object.
        /// </summary>
        [JsonProperty("sc", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("sc")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object? SignficantChange { get; set; }

        [JsonProperty("scVals", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("scVals")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<object>? ScVals { get; set; }

        [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("desc")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Description { get; set; }

        /// <summary>
        /// Like the other nullable ints, Tab is dropped from the output by both serializers when it
        /// has no value.
        /// </summary>
        [JsonProperty("tab", NullValueHandling = NullValueHandling.Ignore)]
        [JsonPropertyName("tab")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Tab { get; set; }
    }
}
