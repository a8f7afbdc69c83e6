/*
 * Activation state with explicit values; 0 is Unknown, so a default value is neither Active nor
 * NotActive.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum ActiveStatus
    {
        Unknown = 0,
        Active = 1,
        NotActive = 2
    }
}
