/*
 * Key usage choice: signing, encryption, or Both to cover the two together.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateUsage
    {
        Signing,
        Encryption,
        Both
    }
}
