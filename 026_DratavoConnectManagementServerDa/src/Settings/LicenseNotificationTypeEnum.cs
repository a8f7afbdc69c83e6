/*
 * Licence notification channels; Sms is the default value 0.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum LicenseNotificationTypeEnum
    {
        Sms = 0,
        Mail = 1,
        Alert = 2,
        Slack = 3,
    }
}
