/*
 * Describes one compliance finding: a device, the rule it broke, and when it became non-compliant.
 * ToString formats it for logs.
 */
using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ComplianceInfoResultView
    {
        public ComplianceInfoResultView()
        {
            
        }

        [JsonProperty("deviceName")]
        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public int? DeviceId { get; set; }

        [JsonProperty("nonCompliantDate")]
        [JsonPropertyName("nonCompliantDate")]
        public DateTimeOffset NonCompliantDate { get; set; }

        [JsonProperty("ruleName")]
        [JsonPropertyName("ruleName")]
        public string RuleName { get; set; }

        [JsonProperty("ruleId")]
        [JsonPropertyName("ruleId")]
        public int? RuleId { get; set; }

        /// <summary>
        /// A null DeviceId or RuleId prints as empty text. For example, a null device id with the
        /// name Pump gives "Device:  - Pump".
        /// </summary>
        public override string ToString()
        {
            return $"{NonCompliantDate} Device: {DeviceId} - {DeviceName} Rule: {RuleId} - {RuleName}";
        }
    }
}
