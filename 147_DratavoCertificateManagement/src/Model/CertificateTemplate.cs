using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Certificate request template.
/// </summary>
public class CertificateTemplate
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CertificateTemplate" /> class.
    /// </summary>
    public CertificateTemplate()
    {
        // New templates target devices and require user authentication unless set otherwise.
        CertificateTarget = CertificateTarget.Device;
        RequireUserAuthentication = true;
    }

    /// <summary>
    ///     Gets or sets the id.
    /// </summary>
    /// <value>
    ///     The id.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    /// <value>
    ///     The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the certification authority id.
    /// </summary>
    /// <value>
    ///     The certification authority id.
    /// </value>
    public int CertificationAuthorityId { get; set; }

    /// <summary>
    ///     Gets or sets the name of the certification authority template. Only used for ADCS.
    /// </summary>
    /// <value>
    ///     The name of the certification authority template.
    /// </value>
    public string CertificationAuthorityTemplateName { get; set; }

    /// <summary>
    ///     Gets or sets the certificate target type.
    /// </summary>
    /// <value>
    ///     The certificate target type.
    /// </value>
    public CertificateTarget CertificateTarget { get; set; }

    /// <summary>
    ///     Gets or sets the subject template.
    /// </summary>
    /// <value>
    ///     The subject template.
    /// </value>
    public string SubjectTemplate { get; set; }
    
    /// <summary>
    ///     Gets or sets the subject alternative name template.
    /// </summary>
    /// <value>
    ///     The subject alternative name template.
    /// </value>
    public string AlternativeSubjectTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the key usage.
    /// </summary>
    /// <value>
    ///     The key usage.
    /// </value>
    public X509KeyUsageFlags CertificateUsage { get; set; }

    /// <summary>
    ///     Gets or sets the size of the key.
    /// </summary>
    /// <value>
    ///     The size of the key.
    /// </value>
    public int KeySize { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [remove existing template on renew].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [remove existing template on renew]; otherwise, <c>false</c>.
    /// </value>
    public bool ShouldRemoveAfterRenew { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [auto renew].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [auto renew]; otherwise, <c>false</c>.
    /// </value>
    public bool UseAutoRenewal { get; set; }

    /// <summary>
    ///     Gets or sets the number of days for auto renew.
    /// </summary>
    /// <value>
    ///     The number of days for auto renew.
    /// </value>
    public int? NumberOfDaysForAutoRenewal { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [preserve private key].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [preserve private key]; otherwise, <c>false</c>.
    /// </value>
    public bool PreservePrivateKey { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [required user authentication].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [required user authentication]; otherwise, <c>false</c>.
    /// </value>
    public bool RequireUserAuthentication { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [disabled].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [disabled]; otherwise, <c>false</c>.
    /// </value>
    public bool Disabled { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [publish to ldap].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [publish to ldap]; otherwise, <c>false</c>.
    /// </value>
    public bool PublishToLdap { get; set; }

    /// <summary>
    ///     Gets or sets the key protection.
    /// </summary>
    /// <value>
    ///     The key protection.
    /// </value>
    public KeyProtection KeyProtection { get; set; }

    /// <summary>
    ///     Gets or sets the hash algorithm.
    /// </summary>
    /// <value>
    ///     The hash algorithm.
    /// </value>
    public HashAlgorithm HashAlgorithm { get; set; }

    /// <summary>
    ///     Gets or sets the validity period of the certificate
    /// </summary>
    public int? ValidPeriodUnits { get; set; }

    /// <summary>
    ///     Gets or sets the validity period units
    /// </summary>
    public ValidPeriod ValidPeriod { get; set; }

    /// <summary>
    ///     Gets or sets the unique id of the template assigned by CA (only used for ADCS)
    /// </summary>
    public Guid CertificateTemplateGuid { get; set; }
}
