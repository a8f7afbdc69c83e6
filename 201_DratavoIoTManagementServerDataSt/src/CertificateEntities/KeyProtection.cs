/*
 * Key protection policy: always protected, protected when supported, or not protected.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum KeyProtection
    {
        Protected,
        ProtectedIfSupported,
        NotProtected
    }
}
