/*
 * Lists a role's permissions together with device group ids and device type ids. The JSON names
 * are PascalCase ("Permissions", "DeviceGroupIds", "DeviceTypeIds") and are the same for both
 * serializers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class RolePermissionsView
    {
        [JsonProperty("Permissions")]
        [JsonPropertyName("Permissions")]
        public IReadOnlyList<PermissionView> Permissions { get; set; }

        [JsonProperty("DeviceGroupIds")]
        [JsonPropertyName("DeviceGroupIds")]
        public IReadOnlyList<int> DeviceGroupIds { get; set; }

        [JsonProperty("DeviceTypeIds")]
        [JsonPropertyName("DeviceTypeIds")]
        public IReadOnlyList<int> DeviceTypeIds { get; set; }
    }
}
