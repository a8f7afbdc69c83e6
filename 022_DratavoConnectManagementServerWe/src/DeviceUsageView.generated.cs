/*
 * Reports, as a single flag, whether any rule includes the device with the given Id. Both JSON
 * serializers use the same key.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceUsageView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("includedInRules")]
        [System.Text.Json.Serialization.JsonPropertyName("includedInRules")]
        public bool IncludedInRules { get; set; }
    }
}
