using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

/// <summary>
/// A certificate together with its device groups and their paths. Certificate is non-nullable but
/// not initialized.
/// </summary>
public class CertificateDataView
{
    /// <summary>
    /// Certificate view
    /// </summary>
    [JsonProperty("certificate")]
    [JsonPropertyName("certificate")]
    public CertificateView Certificate { get; set; }

    /// <summary>
    /// List of associated device groups
    /// </summary>
    [JsonProperty("deviceGroups")]
    [JsonPropertyName("deviceGroups")]
    public List<DeviceGroupView>? DeviceGroups { get; set; }

    /// <summary>
    /// List of associated device group paths
    /// </summary>
    [JsonProperty("deviceGroupPaths")]
    [JsonPropertyName("deviceGroupPaths")]
    public List<string>? DeviceGroupPaths { get; set; }
}
