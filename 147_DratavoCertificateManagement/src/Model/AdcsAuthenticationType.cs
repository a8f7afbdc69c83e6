/*
 * Ways a client can authenticate to an ADCS authority; None is value zero and so the default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum AdcsAuthenticationType
    {
        None,
        Certificate,
        UserNamePassword,
        Kerberos
    }
}
