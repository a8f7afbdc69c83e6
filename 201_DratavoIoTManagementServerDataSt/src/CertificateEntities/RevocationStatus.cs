/*
 * Two-state revocation flag: NotRevoked is the zero default and Revoked is one.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum RevocationStatus
    {
        NotRevoked,
        Revoked
    }
}
