/*
 * Protection levels numbered in reverse, Protected = 1 to NotProtected = 3; no member is zero, so
 * the enum's default has no name.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum KeyProtection
    {
        NotProtected = 3,
        ProtectedIfSupported = 2,
        Protected = 1
    }
}
