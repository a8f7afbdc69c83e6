/*
 * Describes one device action and its inputs as a JSON payload that either Newtonsoft or
 * System.Text.Json can read, because every property carries matching names for both. Scalar flags
 * describe inheritance, visibility and abstractness, and the nested Inputs list holds one
 * ActionFormInputView per argument.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.SemanticEngine.Parser;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms
{
    public class ActionFormView
    {
        [JsonProperty("actionId")]
        [JsonPropertyName("actionId")]
        public string ActionId { get; set; }

        [JsonProperty("actionName")]
        [JsonPropertyName("actionName")]
        public string ActionName { get; set; }

        [JsonProperty("hint")]
        [JsonPropertyName("hint")]
        public string Hint { get; set; }

        /// <summary>
        /// Nullable, so an action without a severity serializes as null rather than as the enum's
        /// first value.
        /// </summary>
        [JsonProperty("severity")]
        [JsonPropertyName("severity")]
        public Severity? Severity { get; set; }

        [JsonProperty("isInherited")]
        [JsonPropertyName("isInherited")]
        public bool IsInherited { get; set; }

        [JsonProperty("hasConversion")]
        [JsonPropertyName("hasConversion")]
        public bool HasConversion { get; set; }

        [JsonProperty("hidden")]
        [JsonPropertyName("hidden")]
        public bool Hidden { get; set; }

        /// <summary>
        /// Starts as true, so a payload that omits this key leaves the action allowed; only an
        /// explicit false turns it off.
        /// </summary>
        [JsonProperty("allowedAsUserAction")]
        [JsonPropertyName("allowedAsUserAction")]
        public bool AllowedAsUserAction { get; set; } = true;

        [JsonProperty("instanceIdRequired")]
        [JsonPropertyName("instanceIdRequired")]
        public bool InstanceIdRequired { get; set; }

        [JsonProperty("exclusionRuleTypes")]
        [JsonPropertyName("exclusionRuleTypes")]
        public List<RuleType> ExclusionRuleTypes { get; set; }

        [JsonProperty("isActionAbstract")]
        [JsonPropertyName("isActionAbstract")]
        public bool IsActionAbstract { get; set; }

        [JsonProperty("overrides")]
        [JsonPropertyName("overrides")]
        public List<string> Overrides { get; set; }

        [JsonProperty("actionSemanticType")]
        [JsonPropertyName("actionSemanticType")]
        public ActionSemanticType? ActionSemanticType { get; set; }

        /// <summary>
        /// Starts as an empty list, so code adding inputs needs no null check unless incoming JSON
        /// sets the key to null.
        /// </summary>
        [JsonProperty("inputs")]
        [JsonPropertyName("inputs")]
        public List<ActionFormInputView> Inputs { set; get; } = new List<ActionFormInputView>();
    }
}
