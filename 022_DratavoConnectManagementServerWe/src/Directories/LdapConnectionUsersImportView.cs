/*
 * Carries the user SIDs to import and the role ids to assign; unlike LdapUsersImportView it has no
 * connection id field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories;

public class LdapConnectionUsersImportView
{
    [JsonProperty("userSids")]
    [System.Text.Json.Serialization.JsonPropertyName("userSids")]
    public List<string> UserSids { get; set; }

    [JsonProperty("roleIds")]
    [System.Text.Json.Serialization.JsonPropertyName("roleIds")]
    public List<int> RoleIds { get; set; }
}
