/*
 * Three ways to handle certificate renewal: do nothing, notify, or renew automatically.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateAutoRenewalAction
    {
        None,
        Notify,
        AutoRenew
    }
}
