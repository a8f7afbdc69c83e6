using System;
using System.Collections.Generic;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Represents a set of information required to carry outs a SCEP enrollment.
/// </summary>
public class ScepInformation
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ScepInformation" /> class.
    /// </summary>
    public ScepInformation()
    {
        // Both the id and the container name get fresh GUIDs, so no two instances share a key
        // container by default.
        Id = Guid.NewGuid();
        SubjectAlternativeNameType = SubjectAlternativeNameType.None;
        // Defaults to a 2048-bit key, 3 retries and a delay of 10 between them.
        KeySize = KeySize.Size2048Bits;
        Retries = 3;
        RetryDelay = 10;
        ContainerName = Guid.NewGuid().ToString();
    }

    /// <summary>
    ///     Gets or sets the id.
    /// </summary>
    /// <value>
    ///     The id.
    /// </value>
    public Guid Id { get; set; }

    /// <summary>
    ///     Gets or sets the URL.
    /// </summary>
    /// <value>
    ///     The URL.
    /// </value>
    public Uri Url { get; set; }

    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    /// <value>
    ///     The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the subject.
    /// </summary>
    /// <value>
    ///     The subject.
    /// </value>
    public string Subject { get; set; }

    /// <summary>
    ///     Gets or sets the type of the subject alternative name.
    /// </summary>
    /// <value>
    ///     The type of the subject alternative name.
    /// </value>
    public SubjectAlternativeNameType SubjectAlternativeNameType { get; set; }

    /// <summary>
    /// Gets or sets the SubjectAlternativeName of the cert
    /// </summary>
    public string? SubjectAlternativeName { get; set; }

    /// <summary>
    /// Gets or sets the NTPrincipalName
    /// </summary>
    public string? NTPrincipalName { get; set; }

    /// <summary>
    ///     Gets or sets the challenge string.
    /// </summary>
    /// <value>
    ///     The challenge string.
    /// </value>
    public string Challenge { get; set; }

    /// <summary>
    ///     Gets or sets the retries.
    /// </summary>
    /// <value>
    ///     The retries.
    /// </value>
    public int Retries { get; set; }

    /// <summary>
    ///     Gets or sets the retry delay.
    /// </summary>
    /// <value>
    ///     The retry delay.
    /// </value>
    public int RetryDelay { get; set; }

    /// <summary>
    ///     Gets or sets the size of the key.
    /// </summary>
    /// <value>
    ///     The size of the key.
    /// </value>
    public KeySize KeySize { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [use as digital signature].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [use as digital signature]; otherwise, <c>false</c>.
    /// </value>
    public bool UseAsDigitalSignature { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [use for key encipherment].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [use for key encipherment]; otherwise, <c>false</c>.
    /// </value>
    public bool UseForKeyEncipherment { get; set; }

    /// <summary>
    /// Gets or sets the fingerprint hash of the cert.
    /// </summary>
    /// <value>
    /// The fingerprint hash to use.
    /// </value>
    public string Fingerprint { get; set; }

    /// <summary>
    /// Gets or sets the name of the container.
    /// </summary>
    /// <value>
    /// The name of the container.
    /// </value>
    public string ContainerName { get; set; }

    /// <summary>
    /// Gets or sets the custom text to show in pin prompt.
    /// </summary>
    /// <value>
    /// The custom text to show in pin prompt.
    /// </value>
    public string CustomTextToShowInPinPrompt { get; set; }

    /// <summary>
    /// Gets or sets the key protection.
    /// </summary>
    /// <value>
    /// The key protection.
    /// </value>
    public KeyProtection KeyProtection { get; set; }

    /// <summary>
    /// Gets or sets the hash algorithm.
    /// </summary>
    /// <value>
    /// The hash algorithm.
    /// </value>
    public HashAlgorithm HashAlgorithm { get; set; }

    /// <summary>
    /// Gets or sets the validity period of the certificate
    /// </summary>
    public ValidPeriod ValidPeriod { get; set; }

    /// <summary>
    /// Gets or sets the validity period units
    /// </summary>
    public int? ValidPeriodUnits { get; set; }

    /// <summary>
    /// Gets or sets teh list of EKUs for the certificate request.
    /// </summary>
    public IEnumerable<EkuEntry> EkuMapping { get; set; }
}
