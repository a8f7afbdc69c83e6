/*
 * Key usage of a certificate; Both is its own value 2, not a bit combination of 0 and 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateUsage
    {
        Signing = 0,
        Encryption = 1,
        Both = 2
    }
}
