namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Class GroupToRolesView.
    /// </summary>
    public class GroupToRolesView
    {
        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>The group identifier.</value>
        [JsonProperty("groupID")]
        [JsonPropertyName("groupID")]
        public int GroupID { get; set; }

        /// <summary>
        /// Gets or sets the role ids.
        /// </summary>
        /// <value>The role ids.</value>
        [JsonProperty("roleIDs")]
        [JsonPropertyName("roleIDs")]
        public List<int> RoleIDs { get; set; }
    }
}
