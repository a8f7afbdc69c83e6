/*
 * Says what to do when an action fails: a required reaction, plus optional retry behavior, a retry
 * limit and a goto index.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public class ActionFailFlowView
    {

        /// <summary>
        /// Reaction is a non-nullable enum, so if it is missing from the JSON it takes the enum's
        /// zero value.
        /// </summary>
        [JsonProperty("reaction")] // For Newtonsoft.Json
        [JsonPropertyName("reaction")] // For System.Text.Json
        public ActionFailReaction Reaction { get; set; }

        /// <summary>
        /// These three are nullable and stay null when not sent, so the code that reads them must
        /// handle that absence.
        /// </summary>
        [JsonProperty("retryFailReaction")] // For Newtonsoft.Json
        [JsonPropertyName("retryFailReaction")] // For System.Text.Json
        public ActionRetryFailReaction? RetryFailReaction { get; set; }

        [JsonProperty("retryAttemptLimit")] // For Newtonsoft.Json
        [JsonPropertyName("retryAttemptLimit")] // For System.Text.Json
        public int? RetryAttemptLimit { get; set; }

        [JsonProperty("goToIndex")] // For Newtonsoft.Json
        [JsonPropertyName("goToIndex")] // For System.Text.Json
        public int? GoToIndex { get; set; }
    }
}
