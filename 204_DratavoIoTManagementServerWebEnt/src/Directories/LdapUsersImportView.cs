/*
 * Defines two request shapes that import directory users by SID and assign role ids; only the
 * first carries the connection id, mirroring the group import views.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapUsersImportView
    {
        /// <summary>
        /// Nullable, so a missing key leaves it null instead of 0; the lists below also stay null,
        /// not empty, when absent.
        /// </summary>
        [JsonProperty("ldapConnectionId")]
        [JsonPropertyName("ldapConnectionId")]
        public int? LdapConnectionId { get; set; }

        [JsonProperty("userSids")]
        [JsonPropertyName("userSids")]
        public List<string> UserSids { get; set; }

        [JsonProperty("roleIds")]
        [JsonPropertyName("roleIds")]
        public List<int> RoleIds { get; set; }
    }

    public class LdapConnectionUsersImportView
    {
        [JsonProperty("userSids")]
        [JsonPropertyName("userSids")]
        public List<string> UserSids { get; set; }

        [JsonProperty("roleIds")]
        [JsonPropertyName("roleIds")]
        public List<int> RoleIds { get; set; }
    }
}
