/*
 * License notification channels: Sms at zero, then Mail, Alert and Slack.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum LicenseNotificationTypeEnum
    {
        Sms = 0,
        Mail,
        Alert,
        Slack
    }
}
