/*
 * Builds the JSON view of one SAML identity provider from stored IdentitySettings, plus an
 * optional Graph API client. The constructor copies the plain fields and turns the signing
 * certificate into a FileView through BuildCertificateFile. It also tags the view with the SAML
 * source name. Graph fields are filled only when a client is passed, and its secret is reduced to
 * a presence flag.
 */
using System.Reflection;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class SAMLSettingsView
{
    /// <summary>
    /// Logger scoped to SAMLSettingsView, whose type is found by reflection from the static
    /// initializer's declaring type.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public SAMLSettingsView()
    {
    }

    /// <summary>
    /// When graphApiClient is left at its null default, IsGraphApiEnabled stays false and the Graph
    /// fields stay null.
    /// </summary>
    public SAMLSettingsView(IdentitySettings identitySettings, GraphApiClient? graphApiClient = null)
    {
        Id = identitySettings.Id;
        Name = identitySettings.Name;
        Enabled = identitySettings.Enabled;
        EntityId = identitySettings.EntityId;
        SsoLoginUrl = identitySettings.SSOLoginUrl;
        SsoLogoutUrl = identitySettings.SSOLogoutUrl;
        CertificateFile = BuildCertificateFile(identitySettings);
        // The filename is copied even when no certificate content exists, so CertificateFileName
        // can be set while CertificateFile is empty.
        CertificateFileName = identitySettings.IDPSigningCertificateFilename;
        // Stores the enum member's name as text, so the JSON carries the name rather than its
        // numeric value.
        Type = IDPSource.SAMLSettings.ToString();
        AutoCreateGroups = identitySettings.AutoCreateGroups;
        MetadataUrl = identitySettings.MetadataUrl;
        MetadataFileName = identitySettings.MetadataFileName;

        if (graphApiClient != null)
        {
            IsGraphApiEnabled = true;
            GraphClientId = graphApiClient.ClientId;
            GraphTenantId = graphApiClient.TenantId;
            // Only presence is reported: a null or empty secret gives false, and the Secret text
            // itself stays null.
            GraphClientSecret = new SecretView { SecretPresent = !string.IsNullOrEmpty(graphApiClient.ClientSecret) };
        }
    }

    /// <summary>
    /// Returns an empty FileView when no certificate content is stored. Otherwise it returns one
    /// holding the filename, the base64 content and the X.509 certificate MIME type.
    /// </summary>
    private FileView BuildCertificateFile(IdentitySettings identitySettings)
    {
        // Only null takes this branch; an empty string goes on to build a FileView with empty
        // content.
        if (identitySettings.IDPSigningCertificateBase64 == null)
        {
            Log.Debug("SAML Settings does not have signature validation certificate");
            return new FileView();
        }

        return new FileView(identitySettings.IDPSigningCertificateFilename, identitySettings.IDPSigningCertificateBase64, "application/x-x509-ca-cert");
    }

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("entityId")]
    [JsonPropertyName("entityId")]
    public string EntityId { get; set; }

    [JsonProperty("ssoLoginUrl")]
    [JsonPropertyName("ssoLoginUrl")]
    public string SsoLoginUrl { get; set; }

    [JsonProperty("ssoLogoutUrl")]
    [JsonPropertyName("ssoLogoutUrl")]
    public string SsoLogoutUrl { get; set; }

    [JsonProperty("certificateFile")]
    [JsonPropertyName("certificateFile")]
    public FileView CertificateFile { get; set; }

    [JsonProperty("certificateFileName")]
    [JsonPropertyName("certificateFileName")]
    public string CertificateFileName { get; set; }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonProperty("autoCreateGroups")]
    [JsonPropertyName("autoCreateGroups")]
    public bool AutoCreateGroups { get; set; }

    [JsonProperty("metadataUrl")]
    [JsonPropertyName("metadataUrl")]
    public string MetadataUrl { get; set; }

    /// <summary>
    /// The JSON key is metadataFileView, not metadataFile, so clients must use that name.
    /// </summary>
    [JsonProperty("metadataFileView")]
    [JsonPropertyName("metadataFileView")]
    public FileView MetadataFile { get; set; }

    [JsonProperty("metadataFileName")]
    [JsonPropertyName("metadataFileName")]
    public string MetadataFileName { get; set; }

    /// <summary>
    /// Set true only by the constructor when a Graph API client is given; deserialized input can
    /// set it to any value.
    /// </summary>
    [JsonProperty("isGraphApiEnabled")]
    [JsonPropertyName("isGraphApiEnabled")]
    public bool IsGraphApiEnabled { get; set; }

    [JsonProperty("graphClientId")]
    [JsonPropertyName("graphClientId")]
    public string GraphClientId { get; set; }

    [JsonProperty("graphClientSecret")]
    [JsonPropertyName("graphClientSecret")]
    public SecretView GraphClientSecret { get; set; }

    [JsonProperty("graphTenantId")]
    [JsonPropertyName("graphTenantId")]
    public string GraphTenantId { get; set; }
}
