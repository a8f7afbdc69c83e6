/*
 * Revocation reasons with explicit values 0 to 5; the default value 0 is Unspecified.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum RevocationReason
    {
        Unspecified = 0,
        KeyCompromised = 1,
        CACompromised = 2,
        Superseded = 3,
        CessationOfOperation = 4,
        OnHold = 5,
    }
}
