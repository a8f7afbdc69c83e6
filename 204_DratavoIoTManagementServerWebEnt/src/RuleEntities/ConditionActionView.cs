/*
 * Describes one action inside a rule. It aims at devices by type id, by device id or by a type
 * within groups, then names the action, gives its inputs by key, and attaches a flow view.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class ConditionActionView
    {
        /// <summary>
        /// DeviceTypeIds and DeviceIds go over the wire with the capitalized "IDs" suffix, as
        /// "deviceTypeIDs" and "deviceIDs".
        /// </summary>
        [JsonProperty("deviceTypeIDs")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeIDs")] // For System.Text.Json
        public List<int> DeviceTypeIds { get; set; }

        [JsonProperty("deviceIDs")] // For Newtonsoft.Json
        [JsonPropertyName("deviceIDs")] // For System.Text.Json
        public List<int> DeviceIds { get; set; }

        [JsonProperty("deviceTypeInDeviceGroups")] // For Newtonsoft.Json
        [JsonPropertyName("deviceTypeInDeviceGroups")] // For System.Text.Json
        public DeviceTypeInDeviceGroups DeviceTypeInDeviceGroups { get; set; }

        [JsonProperty("actionId")] // For Newtonsoft.Json
        [JsonPropertyName("actionId")] // For System.Text.Json
        public string ActionId { get; set; }

        /// <summary>
        /// Inputs are keyed by string and typed as IDictionary. The deserializer picks the concrete
        /// dictionary type.
        /// </summary>
        [JsonProperty("inputs")] // For Newtonsoft.Json
        [JsonPropertyName("inputs")] // For System.Text.Json
        public IDictionary<string, InputView> Inputs { get; set; }

       [JsonProperty("flow")] // For Newtonsoft.Json
       [JsonPropertyName("flow")] // For System.Text.Json
       public ActionFlowView Flow { get; set; }
    }
}
