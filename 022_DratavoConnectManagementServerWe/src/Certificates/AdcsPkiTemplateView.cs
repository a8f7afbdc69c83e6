using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

/// <summary>
/// Enrollment web service settings of an AD CS authority: the enrollment and policy endpoints, the
/// authentication type, and the enrollment certificate with its password.
/// </summary>
public class AdcsPkiTemplateView
{
    public AdcsPkiTemplateView()
    {

    }

    /// <summary>
    /// A null template throws here. The password is always wrapped in a new SecretView, even when
    /// the stored password is null.
    /// </summary>
    public AdcsPkiTemplateView(AdcsPkiTemplate adcsPkiTemplate)
    {
        Protocol = adcsPkiTemplate.Protocol;
        EnrollmentUrl = adcsPkiTemplate.EnrollmentUrl;
        PolicyUrl = adcsPkiTemplate.PolicyUrl;
        AdcsAuthenticationType = adcsPkiTemplate.AdcsAuthenticationType;
        ServerHostName = adcsPkiTemplate.ServerHostName;
        EnrollmentCertificateDesc = adcsPkiTemplate.EnrollmentCertificateDesc;
        EnrollmentCertificateThumbprint = adcsPkiTemplate.EnrollmentCertificateThumbprint;
        EnrollmentCertificateInfo = adcsPkiTemplate.EnrollmentCertificateInfo;
        // Wrapped in SecretView rather than copied as a string, so the raw password is not a
        // direct member of this view.
        EnrollmentCertificatePassword = new SecretView(adcsPkiTemplate.EnrollmentCertificatePassword);
    }
    /// <summary>
    /// Protocol used to connect to a certificate authority
    /// </summary>
    [JsonProperty("protocol")]
    [JsonPropertyName("protocol")]
    public AdcsProtocol Protocol { get; set; }
    
    /// <summary>
    /// EnrollmentURL of the certificate authority
    /// </summary>
    [JsonProperty("enrollmentUrl")]
    [JsonPropertyName("enrollmentUrl")]
    public Uri EnrollmentUrl { get; set; }

    /// <summary>
    /// PolicyURL of the certificate authority
    /// </summary>
    [JsonProperty("policyUrl")]
    [JsonPropertyName("policyUrl")]
    public Uri PolicyUrl { get; set; }

    /// <summary>
    /// The authentication type of the PKI template
    /// </summary>
    [JsonProperty("authenticationType")]
    [JsonPropertyName("authenticationType")]
    public AdcsAuthenticationType AdcsAuthenticationType { get; set; }

    /// <summary>
    /// Server hostname of the certificate authority
    /// </summary>
    [JsonProperty("serverHostName")]
    [JsonPropertyName("serverHostName")]
    public string? ServerHostName { get; set; }

    /// <summary>
    /// The enrollment certificate info
    /// </summary>
    [JsonProperty("enrollmentCertificateInfo")]
    [JsonPropertyName("enrollmentCertificateInfo")]
    public string? EnrollmentCertificateInfo { get; set; }

    /// <summary>
    /// The enrollment certificate description
    /// </summary>
    [JsonProperty("enrollmentCertificateDesc")]
    [JsonPropertyName("enrollmentCertificateDesc")]
    public string? EnrollmentCertificateDesc { get; set; }

    /// <summary>
    /// The enrollment certificate password
    /// </summary>
    [JsonProperty("enrollmentCertificatePassword")]
    [JsonPropertyName("enrollmentCertificatePassword")]
    public SecretView? EnrollmentCertificatePassword { get; set; }

    /// <summary>
    /// The enrollment certificate thumbprint
    /// </summary>
    [JsonProperty("enrollmentCertificateThumbprint")]
    [JsonPropertyName("enrollmentCertificateThumbprint")]
    public string? EnrollmentCertificateThumbprint { get; set; }
}
