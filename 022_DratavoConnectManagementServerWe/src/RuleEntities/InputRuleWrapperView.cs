/*
 * Wraps an incoming rule of any kind with its RuleType, audit data and read-only flag. There are
 * four nullable slots, one for each rule payload type. Nothing in this class makes sure that
 * exactly one slot is filled or that the filled one matches RuleType, so the code that reads it
 * must check.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class InputRuleWrapperView
    {
        [JsonProperty("ruleType")] // For Newtonsoft.Json
        [JsonPropertyName("ruleType")] // For System.Text.Json
        public RuleType RuleType { get; set; }

        /// <summary>
        /// Each payload is nullable and stays null when its key is missing from the JSON.
        /// </summary>
        [JsonProperty("inputActionRule")] // For Newtonsoft.Json
        [JsonPropertyName("inputActionRule")] // For System.Text.Json
        public InputActionRuleView? InputActionRuleView { get; set; }

        [JsonProperty("inputEnrollmentRule")] // For Newtonsoft.Json
        [JsonPropertyName("inputEnrollmentRule")] // For System.Text.Json
        public InputEnrollmentRuleView? InputEnrollmentRuleView { get; set; }

        [JsonProperty("inputIndividualAutomationRule")] // For Newtonsoft.Json
        [JsonPropertyName("inputIndividualAutomationRule")] // For System.Text.Json
        public InputIndividualAutomationRuleView? InputIndividualAutomationRuleView { get; set; }

        [JsonProperty("inputComplianceRule")] // For Newtonsoft.Json
        [JsonPropertyName("inputComplianceRule")] // For System.Text.Json
        public InputComplianceRuleView? InputComplianceRuleView { get; set; }

        [JsonProperty("createdBy")] // For Newtonsoft.Json
        [JsonPropertyName("createdBy")] // For System.Text.Json
        public string CreatedBy { get; set; }

        /// <summary>
        /// CreationDate is not nullable, so if it is omitted it deserializes to
        /// default(DateTimeOffset) rather than null.
        /// </summary>
        [JsonProperty("creationDate")] // For Newtonsoft.Json
        [JsonPropertyName("creationDate")] // For System.Text.Json
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Null means the JSON gave no last-fired date.
        /// </summary>
        [JsonProperty("lastRuleFiredDate")] // For Newtonsoft.Json
        [JsonPropertyName("lastRuleFiredDate")] // For System.Text.Json
        public DateTimeOffset? LastRuleFiredDate { get; set; }

        /// <summary>
        /// This has three states. Null means the key was absent, which is separate from an explicit
        /// false.
        /// </summary>
        [JsonProperty("readOnly")] // For Newtonsoft.Json
        [JsonPropertyName("readOnly")] // For System.Text.Json
        public bool? ReadOnly { get; set; }
    }
}
