/*
 * When a certificate file expires; the default value 0 is Never.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateFileExpirationMode
    {
        Never = 0,
        Scheduled = 1,
        OnDeploy = 2,
        ExpiresAfterDeviceDefault = 3,
    }
}
