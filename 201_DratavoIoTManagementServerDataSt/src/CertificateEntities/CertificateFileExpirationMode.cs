/*
 * When a certificate file expires: never, on a schedule, or on deploy.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateFileExpirationMode
    {
        Never,
        Scheduled,
        OnDeploy
    }
}
