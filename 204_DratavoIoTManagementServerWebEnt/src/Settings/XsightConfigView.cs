/*
 * Maps stored Xsight settings to a JSON view, wrapping the password and client secret in
 * SecretView objects and passing the other values through.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.IoT.ManagementServer.DataStructures.Settings.XsightConfig;

namespace Dratavo.IoT.ManagementServer.WebEntities.Settings;

public class XsightConfigView
{
    public XsightConfigView()
    {
    }

    public XsightConfigView(ConfigModel xsightConfig)
    {
        Url = xsightConfig.Url;
        Enabled = xsightConfig.Enabled;
        UserName = xsightConfig.UserName;
        ClientId = xsightConfig.ClientId;
        // Password and ClientSecret are wrapped, while UserName and ClientId are copied as plain
        // strings.
        Password = new SecretView(xsightConfig.Password);
        ClientSecret = new SecretView(xsightConfig.ClientSecret);
        // Only the certificate file name is copied; neither constructor sets CertificateFile.
        CertificateFileName = xsightConfig.CertificateFileName;
        ReporterPublicGuid = xsightConfig.ReporterPublicGuid;
        GroupId = xsightConfig.GroupId;
    }

    [JsonProperty("url"), JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("userName"), JsonPropertyName("userName")]
    public string? UserName { get; set; }

    [JsonProperty("password"), JsonPropertyName("password")]
    public SecretView? Password { get; set; }

    [JsonProperty("clientId"), JsonPropertyName("clientId")]
    public string? ClientId { get; set; }

    [JsonProperty("clientSecret"), JsonPropertyName("clientSecret")]
    public SecretView? ClientSecret { get; set; }

    /// <summary>
    /// Declared non-nullable with null!, but stays null unless a setter or deserializer fills it.
    /// </summary>
    [JsonProperty("certificateFile"), JsonPropertyName("certificateFile")]
    public FileView CertificateFile { get; set; } = null!;

    [JsonProperty("certificateFileName"), JsonPropertyName("certificateFileName")]
    public string? CertificateFileName { get; set; }

    [JsonProperty("reporterPublicGuid"), JsonPropertyName("reporterPublicGuid")]
    public string? ReporterPublicGuid { get; set; }

    /// <summary>
    /// Nullable, so an omitted groupId stays null rather than 0.
    /// </summary>
    [JsonProperty("groupId"), JsonPropertyName("groupId")]
    public int? GroupId { get; set; }
}
