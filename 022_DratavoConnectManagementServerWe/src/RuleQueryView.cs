/*
 * Filter criteria for rules: an optional rule type plus lists of device, group and device type
 * ids. RuleType is nullable, so a request can leave it out, and the lists have no default, so they
 * stay null when missing from the JSON.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using System.Collections.Generic;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class RuleQueryView
    {
        [JsonProperty("ruleType")]
        [JsonPropertyName("ruleType")]
        public RuleType? RuleType { get; set; }
        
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
