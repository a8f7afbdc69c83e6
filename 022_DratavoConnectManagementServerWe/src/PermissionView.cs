/*
 * Serializable pair of a PermissionTypes value and its FunctionPermissions access. Its JSON keys
 * are PascalCase, unlike the camelCase keys of the neighbouring views, so clients must match that
 * casing.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class PermissionView
    {
        [JsonProperty("PermissionType")]
        [JsonPropertyName("PermissionType")]
        public PermissionTypes PermissionType { get; set; }

        [JsonProperty("Access")]
        [JsonPropertyName("Access")]
        public FunctionPermissions Access { get; set; }
    }
}
