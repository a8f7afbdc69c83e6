using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Represents action flow view type
    /// </summary>

    public class ActionFlowView
    {
        /// <summary>
        /// OnFail Flow
        /// </summary>
        [JsonProperty("onFail")]
        [System.Text.Json.Serialization.JsonPropertyName("onFail")]
        public ActionFailFlowView OnFail { get; set; }
    }
}
