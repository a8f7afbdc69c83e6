/*
 * Encoding of a certificate file; the default value 0 is PEM.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateFormat
    {
        PEM = 0,
        PKCS7 = 1,
        DER = 2,
        PKCS12 = 3
    }
}
