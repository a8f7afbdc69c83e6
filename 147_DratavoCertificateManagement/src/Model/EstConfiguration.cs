/*
 * EST enrollment settings: the factory selects a client by ServiceUrl and Alias, and the manager
 * checks UserName, Password and its certificate against AuthenticationType.
 */
using System;

namespace Dratavo.CertificateManagement.Model;

public class EstConfiguration
{
    public EstConfiguration()
    {
        Mode = EjbcaEstOperationMode.RegistrationAuthority;
    }

    public Guid UniqueCharacteristic { get; set; }
    public EjbcaEstOperationMode Mode { get; set; }
    public EjbcaRaAuthenticationType AuthenticationType { get; set; }
    public string? UserName { get; set; }
    public Password? Password { get; set; }
    public byte[]? Certificate { get; set; }
    public Uri ServiceUrl { get; set; }
    public string Alias { get; set; }
}
