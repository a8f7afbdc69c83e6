/*
 * Describes one directory group as JSON: identifiers, names, email address and two open-ended
 * maps. Every property carries both a Newtonsoft.Json and a System.Text.Json name attribute with
 * the same camelCase string, so the wire shape stays the same whichever serializer handles it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapGroupPrincipalView
    {
        [JsonProperty("primaryGroupId")]
        [JsonPropertyName("primaryGroupId")]
        public string PrimaryGroupId { get; set; }

        [JsonProperty("guid")]
        [JsonPropertyName("guid")]
        public string Guid { get; set; }

        [JsonProperty("sid")]
        [JsonPropertyName("sid")]
        public string Sid { get; set; }

        [JsonProperty("distinguishedName")]
        [JsonPropertyName("distinguishedName")]
        public string DistinguishedName { get; set; }

        [JsonProperty("accountName")]
        [JsonPropertyName("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("displayName")]
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("emailAddress")]
        [JsonPropertyName("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("customAttributes")]
        [JsonPropertyName("customAttributes")]
        public Dictionary<string, string> CustomAttributes { get; set; }

        /// <summary>
        /// Values typed object come back from JSON as the serializer's own types. Newtonsoft.Json
        /// gives plain values or JToken objects, and System.Text.Json gives JsonElement.
        /// </summary>
        [JsonProperty("extraInformation")]
        [JsonPropertyName("extraInformation")]
        public Dictionary<string, object> ExtraInformation { get; set; }
    }
}
