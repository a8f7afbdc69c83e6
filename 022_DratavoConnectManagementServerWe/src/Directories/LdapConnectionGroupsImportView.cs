/*
 * Carries the group SIDs and role IDs for a group import, with matching camelCase names for both
 * JSON serializers. Lists left out of the JSON stay null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
    public class LdapConnectionGroupsImportView
    {
        [JsonProperty("groupSids")]
        [JsonPropertyName("groupSids")]
        public List<string> GroupSids { get; set; }

        [JsonProperty("roleIds")]
        [JsonPropertyName("roleIds")]
        public List<int> RoleIds { get; set; }
    }
}
