namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Represents a CA configured for certificate enrollment.
/// </summary>
public class CertificationAuthority
{
    /// <summary>
    ///     Gets or sets the Id of the CA.
    /// </summary>
    /// <value>
    ///     The Id of the CA.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    ///     Gets or sets the name of the CA.
    /// </summary>
    /// <value>
    ///     The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the type of the certification authority.
    /// </summary>
    /// <value>
    ///     The type of the certification authority.
    /// </value>
    public CertificationAuthorityType CertificationAuthorityType { get; set; }

    /// <summary>
    ///     Gets or sets the specific PKI configuration for source of certificate templates.
    /// </summary>
    /// <value>
    ///     The pki configuration.
    /// </value>
    public CertificationAuthorityConfiguration PkiConfiguration { get; set; }

    /// <summary>
    ///     Gets or sets the specific SCEP configuration.
    /// </summary>
    /// <value>
    ///     The SCEP configuration.
    /// </value>
    /// <remarks>
    ///     This property is only used by certain CA types if CA requires additional SCEP configuration to
    ///     issue certificates - mostly in ADCS cases it's the case.
    /// </remarks>
    public ScepConfiguration? ScepConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the host involved in CloudLink OAuth
    /// </summary>
    public int? CloudLinkId { get; set; }

    /// <summary>
    /// Gets or sets the EST configuration for EJBCA.
    /// </summary>
    public EstConfiguration? EstConfiguration { get; set; }
}
