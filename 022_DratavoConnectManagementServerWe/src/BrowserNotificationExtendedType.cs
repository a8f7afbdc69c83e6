/*
 * Extra notification subtypes, with None at zero as the default.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

public enum BrowserNotificationExtendedType
{
    None = 0,
    DeviceCertsStatusUpdateGenerated = 1,
    CertAndCertAuthSentToRequester = 2,
}
