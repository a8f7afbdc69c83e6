/*
 * Groups a list of chart buckets with an optional profile property view for JSON exchange.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;

public class ChartDataView
{
    /// <summary>
    /// Not initialized here, so the list stays null until it is set.
    /// </summary>
    [JsonProperty("buckets")] [JsonPropertyName("buckets")]
    public List<ChartBucketView> Buckets { get; set; }

    [JsonProperty("profileProperty")]
    [JsonPropertyName("profileProperty")]
    public ProfilePropertyView? ProfileProperty { get; set; }
}
