/*
 * Query criteria for rules: an optional rule type and lists of device, group and device type ids.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class RuleQueryView
    {
        /// <summary>
        /// Nullable, so a request that omits the rule type deserializes with null here instead of
        /// the enum's default member.
        /// </summary>
        [JsonProperty("ruleType")]
        [JsonPropertyName("ruleType")]
        public RuleType? RuleType { get; set; }

        /// <summary>
        /// The lists have no initializer, so an omitted list deserializes as null, not as an empty
        /// list.
        /// </summary>
        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }

        [JsonProperty("groupIds")]
        [JsonPropertyName("groupIds")]
        public List<int> GroupIds { get; set; }

        [JsonProperty("deviceTypeIds")]
        [JsonPropertyName("deviceTypeIds")]
        public List<int> DeviceTypeIds { get; set; }
    }
}
