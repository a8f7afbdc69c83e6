/*
 * Groups default schema attributes into general, group and user lists of key, value and label
 * entries, named alike for both JSON serializers. A list left out of the JSON stays null, and each
 * list keeps its entries in order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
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
