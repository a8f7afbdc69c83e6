/*
 * Reports four plain flags for the device group with the given Id: whether it has devices, whether
 * it has subgroups, and whether rules or mappings include it. Both Newtonsoft.Json and
 * System.Text.Json use the same camelCase keys.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceGroupUsageView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Each flag is a non-nullable bool, so one left unset serializes as false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hasDevices")]
        [System.Text.Json.Serialization.JsonPropertyName("hasDevices")]
        public bool HasDevices { get; set; }

        [Newtonsoft.Json.JsonProperty("hasSubGroups")]
        [System.Text.Json.Serialization.JsonPropertyName("hasSubGroups")]
        public bool HasSubGroups { get; set; }

        [Newtonsoft.Json.JsonProperty("includedInRules")]
        [System.Text.Json.Serialization.JsonPropertyName("includedInRules")]
        public bool IncludedInRules { get; set; }

        [Newtonsoft.Json.JsonProperty("includedInMappings")]
        [System.Text.Json.Serialization.JsonPropertyName("includedInMappings")]
        public bool IncludedInMappings { get; set; }
    }
}
