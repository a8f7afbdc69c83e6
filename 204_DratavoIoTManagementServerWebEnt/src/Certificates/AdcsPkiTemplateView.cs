/*
 * Moves the ADCS PKI enrollment settings of a certificate authority template between the
 * AdcsPkiTemplate entity and JSON. The copy constructor reads each source field into the matching
 * property and wraps the enrollment certificate password in a new SecretView. Each property has
 * both a Newtonsoft and a System.Text.Json name attribute, so both serializers read and write the
 * same camelCase keys.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates;

public class AdcsPkiTemplateView
{
    /// <summary>
    /// Either serializer uses this constructor to create an instance, then fills the properties
    /// from the JSON keys.
    /// </summary>
    public AdcsPkiTemplateView()
    {

    }

    /// <summary>
    /// Every field is read from the argument without a check, so a null argument throws
    /// NullReferenceException.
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
        // The password is always wrapped in a new SecretView, so this property is never null after
        // this constructor, even when the source password is null.
        EnrollmentCertificatePassword = new SecretView(adcsPkiTemplate.EnrollmentCertificatePassword);
    }

    [JsonProperty("protocol")]
    [JsonPropertyName("protocol")]
    public AdcsProtocol Protocol { get; set; }

    [JsonProperty("enrollmentUrl")] [JsonPropertyName("enrollmentUrl")]
    public Uri? EnrollmentUrl { get; set; }

    [JsonProperty("policyUrl")]
    [JsonPropertyName("policyUrl")]
    public Uri? PolicyUrl { get; set; }

    /// <summary>
    /// The JSON key is authenticationType, not the property name.
    /// </summary>
    [JsonProperty("authenticationType")]
    [JsonPropertyName("authenticationType")]
    public AdcsAuthenticationType AdcsAuthenticationType { get; set; }

    [JsonProperty("serverHostName")]
    [JsonPropertyName("serverHostName")]
    public string? ServerHostName { get; set; }

    [JsonProperty("enrollmentCertificateInfo")]
    [JsonPropertyName("enrollmentCertificateInfo")]
    public string? EnrollmentCertificateInfo { get; set; }

    [JsonProperty("enrollmentCertificateDesc")]
    [JsonPropertyName("enrollmentCertificateDesc")]
    public string? EnrollmentCertificateDesc { get; set; }

    [JsonProperty("enrollmentCertificatePassword")]
    [JsonPropertyName("enrollmentCertificatePassword")]
    public SecretView? EnrollmentCertificatePassword { get; set; }

    [JsonProperty("enrollmentCertificateThumbprint")]
    [JsonPropertyName("enrollmentCertificateThumbprint")]
    public string? EnrollmentCertificateThumbprint { get; set; }
}
