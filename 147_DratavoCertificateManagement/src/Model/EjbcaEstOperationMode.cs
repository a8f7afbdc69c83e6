/*
 * EST operation mode for EJBCA: Client is zero and the default, RegistrationAuthority is one.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum EjbcaEstOperationMode
    {
        Client,
        RegistrationAuthority,
    }
}
