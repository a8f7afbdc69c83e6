using JetBrains.Annotations;
using Dratavo.Connect.Common.Certificate;

namespace Dratavo.Connect.Common.Cloning;

/// <summary>
/// Primary constructor sets the three classifying values; the rest is filled afterwards.
/// </summary>
[PublicAPI]
public class ManifestCertificateInfo(CertificateType certificateType, Protocol protocol, ComponentType componentType)
{
    /// <summary>
    ///     The category (e.g. 'Node' for node certificate)
    /// </summary>
    public CertificateType CertificateType { get; set; } = certificateType;

    /// <summary>
    ///     The protocol (e.g. 'Mqtt' for a pa certificate that is only used on MQTT)
    /// </summary>
    public Protocol Protocol { get; set; } = protocol;

    /// <summary>
    /// Which component type the certificate belongs to.
    /// </summary>
    public ComponentType ComponentType { get; set; } = componentType;

    /// <summary>
    ///     The thumbprint from the certificate database
    /// </summary>
    public string? Thumbprint { get; set; }

    /// <summary>
    ///     Whether the certificate is in the trust store
    /// </summary>
    public bool InTrustStore { get; set; }

    /// <summary>
    ///     The encrypted cert content for adding it to the new trust store
    ///     Note: this is required as x509certificate.export() only works if the certificate has private access.
    /// </summary>
    public string? EncryptedContent { get; set; }
    
    /// <summary>
    /// Password for EncryptedContent, kept encrypted like the content itself.
    /// </summary>
    public string? EncryptedPassword { get; set; }

    /// <summary>
    /// Lists identifying fields only; the encrypted content and password are left out of the text.
    /// </summary>
    public override string ToString() => $"Cert '{Thumbprint}' Component={ComponentType.ToString()} Type={CertificateType.ToString()} Protocol={Protocol} InTrustStore={InTrustStore}";
}
