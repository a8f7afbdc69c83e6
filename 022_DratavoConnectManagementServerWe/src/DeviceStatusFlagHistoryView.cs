/*
 * Turns one DeviceStatusFlagHistory record, plus a rule name resolved by the caller, into a
 * display row. The row holds status, compliance status, rule, user, edit date and comment.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceStatusFlagHistoryView
    {
        [Newtonsoft.Json.JsonProperty("status")]
        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public DataStructures.SystemComponentEntities.DeviceStatus? Status { get; set; }

        [Newtonsoft.Json.JsonProperty("complianceStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("complianceStatus")]
        public DataStructures.SystemComponentEntities.ComplianceStatus? ComplianceStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("ruleId")]
        [System.Text.Json.Serialization.JsonPropertyName("ruleId")]
        public int? RuleId { get; set; }

        [Newtonsoft.Json.JsonProperty("ruleName")]
        [System.Text.Json.Serialization.JsonPropertyName("ruleName")]
        public string RuleName { get; set; }

        [Newtonsoft.Json.JsonProperty("userName")]
        [System.Text.Json.Serialization.JsonPropertyName("userName")]
        public string UserName { get; set; }

        [Newtonsoft.Json.JsonProperty("editDate")]
        [System.Text.Json.Serialization.JsonPropertyName("editDate")]
        public DateTimeOffset EditDate { get; set; }

        [Newtonsoft.Json.JsonProperty("comment")]
        [System.Text.Json.Serialization.JsonPropertyName("comment")]
        public string Comment { get; set; }

        public DeviceStatusFlagHistoryView() { }

        public DeviceStatusFlagHistoryView(
            DeviceStatusFlagHistory statusFlagHistory,
            string ruleName)
        {
            EditDate = statusFlagHistory.EditDate;
            Status = statusFlagHistory.Status;
            ComplianceStatus = statusFlagHistory.ComplianceStatus;
            // The record's RuleId is kept only when the caller supplied a rule name. With ruleName
            // null, the view's RuleId is null even if the record has one.
            RuleId = ruleName == null ? null : statusFlagHistory.RuleId;
            // The ?? binds before ?:, which gives three cases. Record RuleId 7 with ruleName
            // "Limit" gives "Limit". RuleId 7 with ruleName null gives "Delete Rule". A null
            // RuleId gives an empty string whatever ruleName is.
            RuleName = statusFlagHistory.RuleId != null ? ruleName ?? "Delete Rule" : string.Empty;
            // A null UserId is shown as "System". Otherwise the name comes from the User
            // navigation through GetUserName.
            UserName = statusFlagHistory.UserId == null ? "System" : statusFlagHistory.User.GetUserName();
            Comment = statusFlagHistory.Comment;
        }
    }
}
