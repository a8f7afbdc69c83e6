using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;

/// <summary>
/// Buckets are not initialized. A default-constructed instance serializes "buckets" as null, not as
/// an empty list.
/// </summary>
public class ChartDataView
{
    /// <summary>
    /// List of chart buckets to be returned for one chart definition.
    /// </summary>
    [JsonProperty("buckets")]
    [JsonPropertyName("buckets")]
    public List<ChartBucketView> Buckets { get; set; }

    /// <summary>
    /// ProfileProperty
    /// </summary>
    [JsonProperty("profileProperty")]
    [JsonPropertyName("profileProperty")]

    public ProfilePropertyView? ProfileProperty { get; set; }

    /// <summary>
    /// Empty ctor
    /// </summary>
    public ChartDataView() { }
}
