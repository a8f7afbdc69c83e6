using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// A security role with its permissions, the number of its users and the device groups and
    /// device types it is limited to.
    /// </summary>
    public class UserRoleView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("permissions")]
        [JsonPropertyName("permissions")]
        public IReadOnlyList<PermissionView> Permissions { get; set; }

        [JsonProperty("userCount")]
        [JsonPropertyName("userCount")]
        public int UserCount { get; set; }

        [JsonProperty("fixedPermissions")]
        [JsonPropertyName("fixedPermissions")]
        public bool FixedPermissions { get; set; }

        [JsonProperty("deviceGroupIds")]
        [JsonPropertyName("deviceGroupIds")]
        public List<int> DeviceGroupIds { get; set; }

        [JsonProperty("deviceTypeIds")]
        [JsonPropertyName("deviceTypeIds")]
        public List<int> DeviceTypeIds { get; set; }
    }
}
