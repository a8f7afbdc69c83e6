/*
 * Holds the settings of one authority type; the factory requires PkiConfiguration to be this type
 * before it builds the matching manager.
 */
using System;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     The Adcs configuration
/// </summary>
public class AdcsConfiguration: CertificationAuthorityConfiguration
{
    public AdcsProtocol Protocol { get; set; }
    public string ServerHostName { get; set; }
    public Uri PolicyServiceUrl { get; set; }
    public Uri EnrolmentServiceUrl { get; set; }
    public AdcsAuthenticationType AuthenticationType { get; set; }
    public string? UserName { get; set; }
    
    /// <summary>
    /// Password keeps the plain value in memory and exposes a protected form through
    /// EncryptedValue.
    /// </summary>
    public Password? Password { get; set; }
    public int CertificateFileId { get; set; }
    public int EnrolmentCertificateId { get; set; }
    public int RootCertificateId { get; set; }
}
