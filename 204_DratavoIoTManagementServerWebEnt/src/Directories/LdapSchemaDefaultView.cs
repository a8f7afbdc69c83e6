/*
 * Describes default schema attributes as lists of key, value and label entries grouped into
 * general, group and user sets. The structure parallels the dictionaries of LdapSchemaView but
 * adds a display label to each entry.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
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
        /// This is the only constructor, so a deserializer must build instances through it, binding
        /// the JSON keys to the parameters key, value and label by name; renaming a parameter away
        /// from its property breaks that binding.
        /// </summary>
        public LdapSchemaDefaultAttributeView(string key, string value, string label)
        {
            Key = key;
            Value = value;
            Label = label;
        }
    }

    public class LdapSchemaDefaultView
    {
        [JsonProperty("generalAttributes")]
        [JsonPropertyName("generalAttributes")]
        public List<LdapSchemaDefaultAttributeView> GeneralAttributes { get; set; }

        [JsonProperty("groupAttributes")]
        [JsonPropertyName("groupAttributes")]
        public List<LdapSchemaDefaultAttributeView> GroupAttributes { get; set; }

        [JsonProperty("userAttributes")]
        [JsonPropertyName("userAttributes")]
        public List<LdapSchemaDefaultAttributeView> UserAttributes { get; set; }
    }
}
