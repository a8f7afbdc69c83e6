using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Represent a user permission
    /// </summary>
    public class PermissionView
    {
        /// <summary>
        /// Permission type
        /// </summary>
        [JsonProperty("PermissionType")]
        [JsonPropertyName("PermissionType")]
        public PermissionTypes PermissionType { get; set; }

        /// <summary>
        /// Granted function permissions
        /// </summary>
        [JsonProperty("Access")]
        [JsonPropertyName("Access")]
        public FunctionPermissions Access { get; set; }

    }
}
