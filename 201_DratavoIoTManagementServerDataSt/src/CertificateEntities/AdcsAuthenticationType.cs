/*
 * Ways to authenticate to ADCS: username and password, certificate, or Kerberos.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum AdcsAuthenticationType
    {
        UserNamePassword,
        Certificate,
        Kerberos
    }
}
