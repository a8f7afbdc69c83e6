/*
 * Transport used for ADCS; the default 0 is Https, and Http is 2, after DCOM.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum AdcsProtocol
    {
        Https = 0,
        DCOM = 1,
        Http = 2,
    }
}
