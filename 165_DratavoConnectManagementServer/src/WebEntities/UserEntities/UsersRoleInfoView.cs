using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// Represents user to role information.
    /// </summary>
    public class UsersRoleInfoView
    {
        /// <summary>
        /// Total number of users, given alongside the per-role breakdown in Roles.
        /// </summary>
        [JsonProperty("totalUserCount")]
        [System.Text.Json.Serialization.JsonPropertyName("totalUserCount")]
        public int TotalUserCount { get; set; }

        [JsonProperty("roles")]
        [System.Text.Json.Serialization.JsonPropertyName("roles")]
        public IEnumerable<UserRoleView> Roles { get; set; }
    }
}
