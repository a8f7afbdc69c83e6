using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;


/// <summary>
/// Authority view properties
/// </summary>
public class AdcsTemplateView : CATemplateView
{
    /// <summary>
    /// Username of certificate authority.
    /// </summary>
    [JsonProperty("username")]
    [JsonPropertyName("username")]
    public string? Username { get; set; }

    /// <summary>
    /// Password of certificate authority.
    /// </summary>
    [JsonProperty("password")]
    [JsonPropertyName("password")]
    public SecretView? Password { get; set; }

    /// <summary>
    /// Whether scep is enabled or not.
    /// </summary>
    [JsonProperty("useScep")]
    [JsonPropertyName("useScep")]
    public bool UseScep { get; set; }

    /// <summary>
    /// Used to store the trust store certificate information
    /// </summary>
    [JsonProperty("trustStoreCertificateInfo")]
    [JsonPropertyName("trustStoreCertificateInfo")]
    public string? TrustStoreCertificate { get; set; }

    /// <summary>
    /// Used to store the trust store certificate description
    /// </summary>
    [JsonProperty("trustStoreCertificateDesc")]
    [JsonPropertyName("trustStoreCertificateDesc")]
    public string? TrustStoreCertificateDesc { get; set; }

    /// <summary>
    /// Used to store the trust store certificate thumbprint
    /// </summary>
    [JsonProperty("trustStoreCertificateThumbprint")]
    [JsonPropertyName("trustStoreCertificateThumbprint")]
    public string? TrustStoreCertificateThumbprint { get; set; }

    /// <summary>
    /// Scep view object containing scep properties.
    /// </summary>
    [JsonProperty("adcsScepTemplate")]
    [JsonPropertyName("adcsScepTemplate")]
    public AdcsScepTemplateView? AdcsScepTemplateView { get; set; }

    /// <summary>
    /// Pki view object containing pki properties.
    /// </summary>
    [JsonProperty("adcsPkiTemplate")]
    [JsonPropertyName("adcsPkiTemplate")]
    public AdcsPkiTemplateView? AdcsPkiTemplateView { get; set; }

    /// <summary>
    /// Leaves both nested views null and UseScep false.
    /// </summary>
    public AdcsTemplateView(){}

    /// <summary>
    /// Base fields are filled first from the generic CA template. The AD CS specific fields then
    /// come from the separate AdcsTemplate.
    /// </summary>
    public AdcsTemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate, AdcsTemplate authorityTemplate)
        : base(certificateAuthorityTemplate)
    {
        // Each nested view is built only when the entity has it, so either or both may stay null
        // in the output. UseScep is copied independently and is not checked against which nested
        // view exists.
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
        // Always creates a SecretView, even when no password is stored.
        Password = new SecretView(authorityTemplate.Password);
    }
}
