namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The Registry service settings (setting "RegistryServiceConfigName"): where the registry is and the
/// credentials and CA certificate (base64) to reach it with.
/// </summary>
public class RegistryServiceConfig
{
    public bool Enabled { get; set; }

    public string Url { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string CertificateBase64 { get; set; }

    public string CertificateFileName { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public byte[] CertificateBytes => string.IsNullOrWhiteSpace(CertificateBase64) ? null : Convert.FromBase64String(CertificateBase64);
}
