using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Stored settings of the Xsight ticketing service (setting "XsightConfig"); the password is kept
/// encrypted by the settings service.
/// </summary>
public class XsightConfig
{
    /// <summary>
    /// The JSON names are the keys of the stored setting; changing them stops existing stored
    /// values from being read back.
    /// </summary>
    [JsonPropertyName("url")] public string Url { get; set; }

    [JsonPropertyName("enabled")] public bool Enabled { get; set; }

    [JsonPropertyName("userName")] public string UserName { get; set; }

    [JsonPropertyName("password")] public string Password { get; set; }

    [JsonPropertyName("clientId")] public string ClientId { get; set; }

    [JsonPropertyName("clientSecret")] public string ClientSecret { get; set; }

    [JsonPropertyName("certificateFileName")] public string CertificateFileName { get; set; }

    [JsonPropertyName("certificateBase64")] public string CertificateBase64 { get; set; }

    [JsonPropertyName("certificateFilePath")] public string CertificateFilePath { get; set; }

    [JsonPropertyName("reporterPublicGuid")] public string ReporterPublicGuid { get; set; }

    /// <summary>
    /// Nullable, so a stored setting without a group reads back as null.
    /// </summary>
    [JsonPropertyName("groupId")] public int? GroupId { get; set; }
}
