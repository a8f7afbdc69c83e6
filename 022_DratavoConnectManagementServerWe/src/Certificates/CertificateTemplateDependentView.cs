/*
 * Holds two optional lists, rules and action configurations, which Newtonsoft.Json and
 * System.Text.Json both map to the same camel-case JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    public class CertificateTemplateDependentView
    {
        /// <summary>
        /// Both attributes name the same key, so either serializer reads and writes "rules".
        /// Without an initializer, a missing key leaves the list null, not empty.
        /// </summary>
        [JsonPropertyName("rules")]
        [JsonProperty("rules")]
        public List<RuleView>? Rules { get; set; }

        /// <summary>
        /// This follows the same dual-attribute pattern, and the list is null when the key is
        /// absent.
        /// </summary>
        [JsonPropertyName("actionConfigurations")]
        [JsonProperty("actionConfigurations")]
        public List<ActionConfigurationView>? ActionConfigurations { get; set; }
    }
}
