/*
 * Kind of subject alternative name; None, at zero, is the default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum SubjectAlternativeNameType
    {
        None,
        RCF822Name,
        DnsName,
        Uri
    }
}
