namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    using System;

    using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

    using Newtonsoft.Json;

    /// <summary>
    /// Class RuleHistoryView.
    /// </summary>
    public class RuleHistoryView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHistoryView" /> class.
        /// </summary>
        public RuleHistoryView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHistoryView" /> class.
        /// </summary>
        /// <param name="history">The history.</param>
        public RuleHistoryView(RuleHistory history)
        {
            this.Id = history.Id;
            this.TimeStamp = history.TimeStamp;
            this.ActionMessage = history.ActionMessage;
            this.Type = RuleHistoryType.RuleTriggered;
            // history.Rule must be loaded, otherwise this throws.
            this.RuleId = history.Rule.Id;
            this.RuleName = history.Rule.Name;
            this.RuleType = history.Rule.RuleType;
            this.Devices = null;
            // For a trigger entry the trigger id is the entry's own id, so trigger rows and their
            // action-result rows share a RuleTriggerId.
            this.RuleTriggerId = history.Id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleHistoryView"/> class.
        /// </summary>
        /// <param name="history">The history.</param>
        /// <param name="actionResultHistory">The action result history.</param>
        public RuleHistoryView(RuleHistory history, ActionResultHistories actionResultHistory)
        {
            this.Id = actionResultHistory.Id;
            this.Type = RuleHistoryType.ActionResult;
            this.TimeStamp = actionResultHistory.TimeStamp;
            this.ActionMessage = actionResultHistory.ActionMessage;
            this.CustomMessage = actionResultHistory.CustomMessage;
            this.RuleId = history.Rule.Id;
            this.RuleName = history.Rule.Name;
            this.RuleType = history.Rule.RuleType;
            // Unlike trigger entries, this may be non-null.
            this.Devices = actionResultHistory.DevicesNames;
            // Taken from the action result's own link rather than history.Id; the two are expected
            // to refer to the same trigger.
            this.RuleTriggerId = actionResultHistory.RuleHistoryId;
            this.ActionResultType = actionResultHistory.ActionResultType;
            // Only action-result entries carry the trigger's time, which separates them from their
            // own TimeStamp.
            this.RuleHistoryTimeStamp = history.TimeStamp;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the rule id.
        /// </summary>
        /// <value>The rule id.</value>
        [JsonProperty("ruleId")]
        public int RuleId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("ruleName")]
        public string RuleName { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty("ruleType")]
        public RuleType RuleType { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        [JsonProperty("timeStamp")]
        public DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the action message.
        /// </summary>
        /// <value>The action message.</value>
        [JsonProperty("actionMessage")]
        public string ActionMessage { get; set; }

        /// <summary>
        /// Gets or sets the custom message.
        /// </summary>
        /// <value>The custom message.</value>
        [JsonProperty("customMessage")]
        public string CustomMessage { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty("type")]
        public RuleHistoryType Type { get; set; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>The devices.</value>
        [JsonProperty("devices")]
        public string[] Devices { get; set; }

        /// <summary>
        /// Gets or sets the type of the action result.
        /// </summary>
        /// <value>The type of the action result.</value>
        [JsonProperty("actionResultType")]
        public ActionResultType ActionResultType { get; set; }

        /// <summary>
        /// Gets or sets the rule trigger id.
        /// </summary>
        /// <value>The rule trigger id.</value>
        [JsonProperty("ruleTriggerId")]
        public int RuleTriggerId { get; set; }

        /// <summary>
        /// Gets or sets the rule trigger time stamp.
        /// </summary>
        /// <value>The rule trigger time stamp.</value>
        [JsonProperty("ruleHistoryTimeStamp")]
        public DateTimeOffset? RuleHistoryTimeStamp { get; set; }
    }
}
