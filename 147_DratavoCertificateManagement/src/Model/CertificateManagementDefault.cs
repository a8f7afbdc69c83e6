/*
 * Key names for the root, enrollment and user-authentication certificates, shared as constants.
 * Because const strings are compiled into the code that uses them, callers must be rebuilt if a
 * value changes.
 */
namespace Dratavo.CertificateManagement.Model
{
    public static class CertificateManagementDefault
    {
        public const string RootCertKey = "root";
        public const string EnrollmentCertKey = "enrollment";
        public const string UserAuthenticationCertKey = "user";
    }
}
