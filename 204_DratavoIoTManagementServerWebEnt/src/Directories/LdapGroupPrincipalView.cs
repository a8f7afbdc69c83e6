/*
 * Holds the identity and attributes of one directory group: primary group id, GUID, SID,
 * distinguished name, account and display names, email address and two open-ended dictionaries.
 * LdapUserPrincipalView declares these same fields separately instead of inheriting them, so a
 * change here is not carried over there.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapGroupPrincipalView
    {
        [JsonProperty("primaryGroupId")]
        [JsonPropertyName("primaryGroupId")]
        public string PrimaryGroupId { get; set; }

        /// <summary>
        /// A string rather than System.Guid, so its text passes through without being parsed or
        /// validated.
        /// </summary>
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
        /// Values are typed object, so after deserialization they arrive as JsonElement under
        /// System.Text.Json and as primitives or JToken instances under Newtonsoft.
        /// </summary>
        [JsonProperty("extraInformation")]
        [JsonPropertyName("extraInformation")]
        public Dictionary<string, object> ExtraInformation { get; set; }
    }
}
