/*
 * A request body that names users and groups by id, with the role ids to add to them and the role
 * ids to remove from them. None of the four sets has an initializer, so any set left out of the
 * JSON stays null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class UpdateRolesView
    {
        [JsonProperty("userIds")]
        [JsonPropertyName("userIds")]
        public IEnumerable<int> UserIds { get; set; }

        [JsonProperty("groupIds")]
        [JsonPropertyName("groupIds")]
        public IEnumerable<int> GroupIds { get; set; }

        [JsonProperty("addedRoleIds")]
        [JsonPropertyName("addedRoleIds")]
        public IEnumerable<int> AddedRoleIds { get; set; }

        [JsonProperty("removedRoleIds")]
        [JsonPropertyName("removedRoleIds")]
        public IEnumerable<int> RemovedRoleIds { get; set; }
    }
}
