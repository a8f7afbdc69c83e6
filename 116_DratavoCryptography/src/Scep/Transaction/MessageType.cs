/*
 * SCEP message type codes. They are fixed protocol numbers rather than a sequence, so
 * CertificateResponse is 3.
 */
namespace Dratavo.Cryptography.Scep.Transaction
{
    public enum MessageType
    {
        CertificationRequest = 19,
        CertificateResponse = 3,
        ResponseStatusCheck = 20,
        RetrieveCertificate = 21,
        RetrieveRevokationList = 22,
    }
}
