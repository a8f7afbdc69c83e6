/*
 * Revocation state where Unknown is 2, not 0, so the default value means NotRevoked.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum RevocationStatus
    {
        NotRevoked = 0,
        Revoked = 1,
        Unknown = 2,
    }
}
