/*
 * Lists a role's permissions and the device group and device type ids tied to it. Unlike the
 * camelCase names used elsewhere, the JSON names here are PascalCase on both serializers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class RolePermissionsView
    {
        /// <summary>
        /// Exposed as read-only list interfaces, so consumers cannot add entries through these
        /// properties.
        /// </summary>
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
