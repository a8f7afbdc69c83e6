/*
 * Carries one user's function permissions under camelCase JSON names for both serializers. The map
 * gives the permissions for each permission type. The two flags report whether action and
 * device-type permissions are group-specific.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// This class holds information about user's function permissions.
    /// </summary>
    public class UserPermissionsView
    {
        /// <summary>
        /// Exposed as a read-only dictionary, so consumers can look up entries but cannot add them
        /// through this interface; each permission type key appears at most once.
        /// </summary>
        [JsonProperty("permissions")]
        [System.Text.Json.Serialization.JsonPropertyName("permissions")]
        public IReadOnlyDictionary<PermissionTypes, FunctionPermissions> Permissions { get; set; }

        [JsonProperty("groupSpecificActionPermissions")]
        [System.Text.Json.Serialization.JsonPropertyName("groupSpecificActionPermissions")]
        public bool GroupSpecificActionPermissions { get; set; }

        [JsonProperty("groupSpecificDevTypePermissions")]
        [System.Text.Json.Serialization.JsonPropertyName("groupSpecificDevTypePermissions")]
        public bool GroupSpecificDevTypePermissions { get; set; }
    }
}
