using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;

/// <summary>
/// One chart bucket: a label with a count. The bucket is bounded by an optional time range or by an
/// optional numeric range, or by neither.
/// </summary>
public class ChartBucketView
{
    /// <summary>
    /// Property to hold start time of time series records per device.
    /// </summary>
    [JsonProperty("startTime")]
    [JsonPropertyName("startTime")]
    public DateTimeOffset? StartTime { get; set; }

    /// <summary>
    /// Property to hold end time of time series records per device.
    /// </summary>
    [JsonProperty("endTime")]
    [JsonPropertyName("endTime")]
    public DateTimeOffset? EndTime { get; set; }

    /// <summary>
    /// Property to hold start value of numeric records per device.
    /// </summary>
    [JsonProperty("startValue")]
    [JsonPropertyName("startValue")]
    public decimal? StartValue { get; set; }

    /// <summary>
    /// Property to hold end value of numeric records per device.
    /// </summary>
    [JsonProperty("endValue")]
    [JsonPropertyName("endValue")]
    public decimal? EndValue { get; set; }

    /// <summary>
    /// Property to hold key of the records group
    /// </summary>
    [JsonProperty("label")]
    [JsonPropertyName("label")]
    public string Label { get; set; }


    /// <summary>
    /// Property to hold the count of the records in this group
    /// </summary>
    [JsonProperty("count")]
    [JsonPropertyName("count")]
    public int Count { get; set; }

    /// <summary>
    /// Empty ct
    /// </summary>
    public ChartBucketView() { }

    /// <summary>
    /// Ct from parameter
    /// </summary>
    public ChartBucketView(string label, int count, DateTimeOffset? startTime = default, DateTimeOffset? endTime = default, decimal? startValue = default, decimal? endValue = default)
    {
        // Every bound defaults to null. Callers set only the pair that matches the bucket kind, so
        // serializers see the other pair as null.
        Label = label;
        Count = count;
        StartTime = startTime;
        EndTime = endTime;
        StartValue = startValue;
        EndValue = endValue;
    }
}
