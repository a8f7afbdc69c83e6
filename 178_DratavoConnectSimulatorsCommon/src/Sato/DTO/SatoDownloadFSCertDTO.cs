namespace Dratavo.Connect.Simulators.Common.Sato.DTO;

using System.Text.Json.Serialization;

/// <summary>
/// File-store certificate pushed to a Sato printer: the Base64 content, its decoded length, the
/// Base64 SHA-256 of the decoded bytes and the file name it is stored under.
/// </summary>
public class SatoDownloadFSCertDTO
{
    [JsonPropertyName("content")]
    public string content { get; set; }

    [JsonPropertyName("size")]
    public int size { get; set; }

    [JsonPropertyName("hash")]
    public string hash { get; set; }

    [JsonPropertyName("name")]
    public string name { get; set; }
}
