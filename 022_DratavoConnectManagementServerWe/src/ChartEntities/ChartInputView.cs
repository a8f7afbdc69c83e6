/*
 * Describes one requested chart: the property to chart (a connect property, or a state property
 * with its type), plus the time zone, time interval, bucket count and chart type.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;

public class ChartInputView
{
    /// <summary>
    /// Every member here except StatePropertyType is nullable and may be omitted. StatePropertyType
    /// falls back to its enum default when it is omitted.
    /// </summary>
    [JsonProperty("connectPropertyId")]
    [JsonPropertyName("connectPropertyId")]
    public ConnectProperty? ConnectPropertyId { get; set; }
    
    [JsonProperty("statePropertyId")]
    [JsonPropertyName("statePropertyId")]
    public string? StatePropertyId { get; set; }
    
    [JsonProperty("statePropertyType")]
    [JsonPropertyName("statePropertyType")]
    public PropertyType StatePropertyType { get; set; }
    
    [JsonProperty("timeZone")]
    [JsonPropertyName("timeZone")]
    public string? TimeZone { get; set; }
    
    [JsonProperty("timeInterval")]
    [JsonPropertyName("timeInterval")]
    public ChartTimeInterval? TimeInterval { get; set; }
    
    [JsonProperty("bucketsCount")]
    [JsonPropertyName("bucketsCount")]
    public int? BucketsCount { get; set; }
    
    [JsonProperty("chartType")]
    [JsonPropertyName("chartType")]
    public ChartType? ChartType { get; set; }
}
