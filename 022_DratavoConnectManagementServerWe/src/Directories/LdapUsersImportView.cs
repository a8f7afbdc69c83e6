/*
 * Carries the user SIDs and role ids for a users import plus an LDAP connection id. The id is
 * nullable, so a request without it deserializes to null rather than 0, and the keys match under
 * both JSON serializers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories;

public class LdapUsersImportView
{
    [JsonProperty("ldapConnectionId")]
    [System.Text.Json.Serialization.JsonPropertyName("ldapConnectionId")]
    public int? LdapConnectionId { get; set; }

    [JsonProperty("userSids")]
    [System.Text.Json.Serialization.JsonPropertyName("userSids")]
    public List<string> UserSids { get; set; }

    [JsonProperty("roleIds")]
    [System.Text.Json.Serialization.JsonPropertyName("roleIds")]
    public List<int> RoleIds { get; set; }
}
