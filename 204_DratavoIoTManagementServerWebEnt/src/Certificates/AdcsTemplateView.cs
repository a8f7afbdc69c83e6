/*
 * Adds the ADCS-specific settings to the shared certificate authority view: credentials, a trust
 * store certificate and two optional sub-template views. The constructor first lets the base class
 * copy the common fields from the CertificateAuthorityTemplate. It then builds the SCEP and PKI
 * sub-views from the AdcsTemplate only when they are present, and copies the remaining values.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates;

public class AdcsTemplateView : CATemplateView
{
    public AdcsTemplateView()
    {

    }

    /// <summary>
    /// Both arguments are dereferenced without a check, so a null for either one throws
    /// NullReferenceException.
    /// </summary>
    public AdcsTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, AdcsTemplate authorityTemplate) : base(
        certificateAuthorityTemplate)
    {
        // When a sub-template is absent, its view property stays null, and by default both
        // serializers write it as a JSON null.
        if (authorityTemplate.AdcsScepTemplate is not null)
        {
            AdcsScepTemplateView = new AdcsScepTemplateView(authorityTemplate.AdcsScepTemplate);
        }

        if (authorityTemplate.AdcsPkiTemplate is not null)
        {
            AdcsPkiTemplateView = new AdcsPkiTemplateView(authorityTemplate.AdcsPkiTemplate);
        }

        Username = authorityTemplate.Username;
        UseScep = authorityTemplate.UseScep;
        TrustStoreCertificateDesc = authorityTemplate.TrustStoreCertificateDesc;
        TrustStoreCertificate = authorityTemplate.TrustStoreCertificate;
        TrustStoreCertificateThumbprint = authorityTemplate.TrustStoreCertificateThumbprint;
        // The password is always wrapped in a new SecretView, so it is never null after this
        // constructor even when the source password is null.
        Password = new SecretView(authorityTemplate.Password);
    }

    [JsonProperty("username")]
    [JsonPropertyName("username")]
    public string? Username { get; set; }

    [JsonProperty("password")]
    [JsonPropertyName("password")]
    public SecretView? Password { get; set; }

    [JsonProperty("useScep")]
    [JsonPropertyName("useScep")]
    public bool UseScep { get; set; }

    /// <summary>
    /// The property TrustStoreCertificate is serialized under the key trustStoreCertificateInfo,
    /// not a name based on the property.
    /// </summary>
    [JsonProperty("trustStoreCertificateInfo")]
    [JsonPropertyName("trustStoreCertificateInfo")]
    public string? TrustStoreCertificate { get; set; }

    [JsonProperty("trustStoreCertificateDesc")]
    [JsonPropertyName("trustStoreCertificateDesc")]
    public string? TrustStoreCertificateDesc { get; set; }

    [JsonProperty("trustStoreCertificateThumbprint")]
    [JsonPropertyName("trustStoreCertificateThumbprint")]
    public string? TrustStoreCertificateThumbprint { get; set; }

    [JsonProperty("adcsScepTemplate")]
    [JsonPropertyName("adcsScepTemplate")]
    public AdcsScepTemplateView? AdcsScepTemplateView { get; set; }

    [JsonProperty("adcsPkiTemplate")]
    [JsonPropertyName("adcsPkiTemplate")]
    public AdcsPkiTemplateView? AdcsPkiTemplateView { get; set; }
}
