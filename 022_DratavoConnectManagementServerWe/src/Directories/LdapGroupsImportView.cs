/*
 * Request body for importing groups: SIDs, role IDs and a nullable connection ID. The connection
 * ID stays null when the JSON omits it, and so do both lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapGroupsImportView
    {
        [JsonProperty("ldapConnectionId")]
        [JsonPropertyName("ldapConnectionId")]
        public int? LdapConnectionId { get; set; }

        [JsonProperty("groupSids")]
        [JsonPropertyName("groupSids")]
        public List<string> GroupSids { get; set; }

        [JsonProperty("roleIds")]
        [JsonPropertyName("roleIds")]
        public List<int> RoleIds { get; set; }
    }
}
