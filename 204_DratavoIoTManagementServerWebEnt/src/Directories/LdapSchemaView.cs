/*
 * Holds the LDAP attribute mapping as three string-to-string dictionaries: general, group and
 * user.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapSchemaView
    {
        /// <summary>
        /// All three dictionaries start null, even when the enclosing view creates this object
        /// eagerly, so readers must allow for null.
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
