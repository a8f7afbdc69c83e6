using System;
using Newtonsoft.Json;
using RuleAlert = Dratavo.IoT.ManagementServer.DataStructures.RuleEntities.RuleAlert;
using RuleType = Dratavo.IoT.ManagementServer.DataStructures.RuleEntities.RuleType;

namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    /// <summary>
    /// Rule alert.
    /// </summary>
    public class RuleAlertView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleAlertView" /> class.
        /// </summary>
        public RuleAlertView()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuleAlertView" /> class.
        /// </summary>
        /// <param name="alert">Underlying rule alert data.</param>
        public RuleAlertView(RuleAlert alert)
        {
            // The alert and its Rule must not be null. The rule's id, name and type are flattened
            // into top-level fields.
            Id = alert.Id;
            // By default Newtonsoft writes a DateTimeOffset as ISO 8601 with its offset, so the
            // alert's original offset reaches the client.
            TimeStamp = alert.TimeStamp;
            // If DevicesNames is null, "devices" serializes as null rather than an empty array.
            Devices = alert.DevicesNames;
            Action = alert.ActioName;
            RuleId = alert.Rule.Id;
            RuleName = alert.Rule.Name;
            RuleType = alert.Rule.RuleType;
        }

        /// <summary>
        /// Id.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Rule's id.
        /// </summary>
        [JsonProperty("ruleId")]
        public int RuleId { get; set; }

        /// <summary>
        /// Rule's type.
        /// </summary>
        [JsonProperty("ruleType")]
        public RuleType RuleType { get; set; }

        /// <summary>
        /// Rule's name.
        /// </summary>
        [JsonProperty("ruleName")]
        public string RuleName { get; set; }

        /// <summary>
        /// Alert generation time.
        /// </summary>
        [JsonProperty("timeStamp")]
        public DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// Alert action.
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// List of the device names which this alert applies to.
        /// </summary>
        [JsonProperty("devices")]
        public string[] Devices { get; set; }
    }
}
