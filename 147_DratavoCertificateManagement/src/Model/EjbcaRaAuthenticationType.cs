/*
 * How an EJBCA registration authority authenticates; CertificateAndBasic is its own member, not a
 * combined flag.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum EjbcaRaAuthenticationType
    {
        Certificate,
        Basic,
        CertificateAndBasic,
    }
}
