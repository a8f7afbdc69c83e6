/*
 * EJBCA authentication modes: credentials, certificate, or certificate and credentials together.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    public enum EjbcaAuthenticationType
    {
        UserNamePassword,
        Certificate,
        CertificateAndUserNamePassword
    }
}
