/*
 * Key usage for a certificate; members take implicit values 0 to 3, with None as default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum CertificateUsage
    {
        None,
        Signing,
        Encryption,
        SigningAndEncryption
    }
}
