/*
 * Maps the stored license alert config to a JSON view and back. It holds a device threshold, the
 * channels to alert through and the recipients for SMS, email and Slack. Each property carries the
 * same camelCase name for Newtonsoft and System.Text.Json, so both serializers produce one shape.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// Settings view for license alerts: the device count threshold, the channels to use and the
/// recipients for each.
/// </summary>
public class LicenseNotificationConfigView
{
    public LicenseNotificationConfigView()
    {
    }

    public LicenseNotificationConfigView(LicenseNotificationConfig licenseNotificationConfig)
    {
        // The threshold is copied as is, with no range check, so zero or negative values pass
        // through.
        DevicesRemainingThreshold = licenseNotificationConfig.DevicesRemainingThreshold;
        // Lists and arrays below are shared with the config, not copied.
        LicenseNotificationTypeEnums = licenseNotificationConfig.LicenseNotificationTypeEnums;
        SmsRecipientNumbers = licenseNotificationConfig.SmsRecipientNumbers;
        EmailRecipients = licenseNotificationConfig.EmailRecipients;
        // UpdatedByUser, Enabled and SlackChannel are plain values, so later changes to the
        // config's flags do not reach the view.
        UpdatedByUser = licenseNotificationConfig.UpdatedByUser;
        Enabled = licenseNotificationConfig.Enabled;
        SlackChannel = licenseNotificationConfig.SlackChannel;
    }

    [JsonProperty("devicesRemainingThreshold")]
    [JsonPropertyName("devicesRemainingThreshold")]
    public int DevicesRemainingThreshold { get; set; }

    /// <summary>
    /// Lists the channels to use; the recipient arrays and SlackChannel are not checked against it
    /// here.
    /// </summary>
    [JsonProperty("licenseNotificationTypeEnums")]
    [JsonPropertyName("licenseNotificationTypeEnums")]
    public List<LicenseNotificationTypeEnum> LicenseNotificationTypeEnums { get; set; }

    /// <summary>
    /// Stays null if the config holds null; no empty array is put in its place.
    /// </summary>
    [JsonProperty("smsRecipientNumbers")]
    [JsonPropertyName("smsRecipientNumbers")]
    public string[] SmsRecipientNumbers { get; set; }

    [JsonProperty("emailRecipients")]
    [JsonPropertyName("emailRecipients")]
    public string[] EmailRecipients { get; set; }
    [JsonProperty("updatedByUser")]
    [JsonPropertyName("updatedByUser")]
    public bool UpdatedByUser { get; set; }

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("slackChannel")]
    [JsonPropertyName("slackChannel")]
    public string SlackChannel { get; set; }
}
