/*
 * ADCS authentication modes; the default value 0 is UserNamePassword, while None is 3.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum AdcsAuthenticationType
    {
        UserNamePassword = 0,
        Certificate = 1,
        Kerberos = 2,
        None = 3
    }
}
