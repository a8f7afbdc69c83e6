/*
 * Whether a certificate is issued for a device or a user; Device is zero and the default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum CertificateTarget
    {
        Device,
        User
    }
}
