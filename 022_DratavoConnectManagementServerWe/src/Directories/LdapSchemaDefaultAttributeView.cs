/*
 * Holds the key, value and label of one default schema attribute, and sets them only through the
 * constructor.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapSchemaDefaultAttributeView
    {
        [JsonProperty("key")]
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        [JsonPropertyName("value")]
        public string Value { get; set; }

        [JsonProperty("label")]
        [JsonPropertyName("label")]
        public string Label { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so a deserializer has to go through this one,
        /// matching the parameter names to the properties.
        /// </summary>
        public LdapSchemaDefaultAttributeView(string key, string value, string label)
        {
            Key = key;
            Value = value;
            Label = label;
        }
    }
}
