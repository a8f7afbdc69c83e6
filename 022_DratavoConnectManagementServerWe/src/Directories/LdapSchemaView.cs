/*
 * Holds the general, group and user schema attributes as string-to-string maps, under the same
 * camelCase names for both JSON serializers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapSchemaView
    {
        /// <summary>
        /// A section missing from the JSON stays null, not empty, so check it before looking up
        /// keys.
        /// </summary>
        [JsonProperty("generalAttributes")]
        [JsonPropertyName("generalAttributes")]
        public Dictionary<string, string> GeneralAttributes { get; set; }

        [JsonProperty("groupAttributes")]
        [JsonPropertyName("groupAttributes")]
        public Dictionary<string, string> GroupAttributes { get; set; }

        [JsonProperty("userAttributes")]
        [JsonPropertyName("userAttributes")]
        public Dictionary<string, string> UserAttributes { get; set; }
    }
}
