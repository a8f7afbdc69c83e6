using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Who is told, and how, when few licensed devices remain (setting "LicenseNotificationConfigName").
/// </summary>
public class LicenseNotificationConfig
{
    public int DevicesRemainingThreshold { get; set; }

    public List<LicenseNotificationTypeEnum> LicenseNotificationTypeEnums { get; set; }

    public string[] SmsRecipientNumbers { get; set; }

    public string[] EmailRecipients { get; set; }

    public bool UpdatedByUser { get; set; }

    public bool Enabled { get; set; }

    public string SlackChannel { get; set; }
}
