/*
 * Certificate encodings PEM, PKCS7, DER and PKCS12, numbered 0 to 3.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum CertificateFormat
    {
        PEM,
        PKCS7,
        DER,
        PKCS12
    }
}
