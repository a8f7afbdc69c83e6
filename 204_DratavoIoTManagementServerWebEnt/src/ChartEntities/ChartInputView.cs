/*
 * Selects the connect property or state property to chart and gives its property type.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;

/// <summary>
/// Request for the device attribute or state attribute bucket chart
/// </summary>
public class ChartInputView
{
    /// <summary>
    /// Typed as ConnectProperty and serialized under the key connectPropertyId.
    /// </summary>
    [JsonProperty("connectPropertyId")] [JsonPropertyName("connectPropertyId")]
    public ConnectProperty ConnectPropertyId { get; set; }

    [JsonProperty("statePropertyId")] [JsonPropertyName("statePropertyId")]
    public string? StatePropertyId { get; set; }

    [JsonProperty("statePropertyType")] [JsonPropertyName("statePropertyType")]
    public PropertyType StatePropertyType { get; set; }

    [JsonProperty("timeZone")]
    [JsonPropertyName("timeZone")]
    public string? TimeZone { get; set; }

    [JsonProperty("timeInterval")] [JsonPropertyName("timeInterval")]
    public ChartTimeInterval? TimeInterval { get; set; }

    /// <summary>
    /// The time zone, time interval, bucket count and chart type are all nullable. Each one
    /// deserializes to null when its key is missing, not to a default value such as 0.
    /// </summary>
    [JsonProperty("bucketsCount")]
    [JsonPropertyName("bucketsCount")]
    public int? BucketsCount { get; set; }

    [JsonProperty("chartType")] [JsonPropertyName("chartType")]
    public ChartType? ChartType { get; set; }
}
