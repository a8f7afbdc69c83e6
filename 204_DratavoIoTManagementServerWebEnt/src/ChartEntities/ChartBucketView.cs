/*
 * One bucket of a chart result: a label and a count, with optional start and end times and
 * optional start and end values.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;

public class ChartBucketView
{
    public ChartBucketView()
    {

    }

    /// <summary>
    /// Only label and count are required, and the range arguments default to null. A time bucket
    /// can pass just startTime and endTime and leave both values null.
    /// </summary>
    public ChartBucketView(string label, int count, DateTimeOffset? startTime = null, DateTimeOffset? endTime = null, float? startValue = null, float? endValue = null)
    {
        Label = label;
        Count = count;
        StartTime = startTime;
        EndTime = endTime;
        StartValue = startValue;
        EndValue = endValue;
    }

    [JsonProperty("startTime")] [JsonPropertyName("startTime")]
    public DateTimeOffset? StartTime { get; set; }

    [JsonProperty("endTime")]
    [JsonPropertyName("endTime")]
    public DateTimeOffset? EndTime { get; set; }

    [JsonProperty("startValue")] [JsonPropertyName("startValue")]
    public float? StartValue { get; set; }

    [JsonProperty("endValue")]
    [JsonPropertyName("endValue")]
    public float? EndValue { get; set; }

    [JsonProperty("label")] [JsonPropertyName("label")]
    public string Label { get; set; }

    [JsonProperty("count")] [JsonPropertyName("count")]
    public int Count { get; set; }
}
