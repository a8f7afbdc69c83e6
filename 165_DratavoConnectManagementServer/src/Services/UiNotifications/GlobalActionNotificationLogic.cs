/*
 * Names the notification logic variants for global actions, each with a matching Description.
 */
using System.ComponentModel;

namespace Dratavo.Connect.ManagementServer.Services.UiNotifications
{
    public enum GlobalActionNotificationLogic
    {
        [Description("Common")]
        Common,
        [Description("CertificateRelated")]
        CertificateRelated
    }
}
