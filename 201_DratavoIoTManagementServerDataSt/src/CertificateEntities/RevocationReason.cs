/*
 * Reasons for revoking a certificate, from Unspecified at 0 to OnHold at 5.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum RevocationReason
    {   
        Unspecified,
        KeyCompromised,
        CACompromised,
        Superseded,
        CessationOfOperation,
        OnHold
    }
}
