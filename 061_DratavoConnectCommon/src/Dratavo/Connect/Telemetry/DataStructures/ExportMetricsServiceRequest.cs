/*
 * Models an OTLP metrics export request as JSON. A request holds resource metrics, each of which
 * pairs a resource with scope metrics. Each scope holds metrics, and each metric carries a gauge
 * or a sum whose data points hold attributes, nanosecond timestamps and a value. The classes share
 * no state and contain no logic, so they only shape what the two serializers read and write. Most
 * lists start empty so callers can append at once, but both attribute lists start as null.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Telemetry.DataStructures;

/// <summary>
/// Mirrors the OTLP JSON export request; each property carries both System.Text.Json and Newtonsoft
/// names so either serializer yields the same camelCase keys.
/// </summary>
public class ExportMetricsServiceRequestDto
{
    [System.Text.Json.Serialization.JsonPropertyName("resourceMetrics")]
    [Newtonsoft.Json.JsonProperty("resourceMetrics")]
    public List<ResourceMetricDto> ResourceMetrics { get; set; } = new List<ResourceMetricDto>();
}

public class ResourceMetricDto
{
    /// <summary>
    /// Non-list members start as null despite their non-nullable type and are filled only by
    /// deserialization or the caller.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("resource")]
    [Newtonsoft.Json.JsonProperty("resource")]
    public ResourceDto Resource { get; set; } = null!;

    /// <summary>
    /// Starts as an empty list, so a new resource metric can take scope entries without first
    /// creating the list.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("scopeMetrics")]
    [Newtonsoft.Json.JsonProperty("scopeMetrics")]
    public List<ScopeMetricsDto> ScopeMetrics { get; set; } = new List<ScopeMetricsDto>();
}

public class ScopeMetricsDto
{
    [System.Text.Json.Serialization.JsonPropertyName("scope")]
    [Newtonsoft.Json.JsonProperty("scope")]
    public InstrumentationScopeDto Scope { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("metrics")]
    [Newtonsoft.Json.JsonProperty("metrics")]
    public List<MetricDto> Metrics { get; set; } = new List<MetricDto>();
}

public class ResourceDto
{
    /// <summary>
    /// The value is typed as object, so a deserialized attribute value can be any JSON value type
    /// and needs a runtime type check before use.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("attributes")]
    [Newtonsoft.Json.JsonProperty("attributes")]
    public List<KeyValuePair<string, object>> Attributes { get; set; } = null!;

    /// <summary>
    /// Defaults to 0 when the JSON omits it.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("droppedAttributesCount")]
    [Newtonsoft.Json.JsonProperty("droppedAttributesCount")]
    public int DroppedAttributesCount { get; set; }
}
public class InstrumentationScopeDto
{

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    [Newtonsoft.Json.JsonProperty("name")]
    public string Name { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("version")]
    [Newtonsoft.Json.JsonProperty("version")]
    public string Version { get; set; } = null!;
}
public class MetricDto
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    [Newtonsoft.Json.JsonProperty("name")]
    public string Name { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    [Newtonsoft.Json.JsonProperty("description")]
    public string Description { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("unit")]
    [Newtonsoft.Json.JsonProperty("unit")]
    public string Unit { get; set; } = null!;

    /// <summary>
    /// Gauge and Sum both start as null and are filled only by the incoming JSON or the caller, so
    /// check each for null before reading its data points.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("gauge")]
    [Newtonsoft.Json.JsonProperty("gauge")]
    public GaugeDto Gauge { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("sum")]
    [Newtonsoft.Json.JsonProperty("sum")]
    public SumDto Sum { get; set; } = null!;
}

public class GaugeDto
{
    [System.Text.Json.Serialization.JsonPropertyName("dataPoints")]
    [Newtonsoft.Json.JsonProperty("dataPoints")]
    public List<DataPointDto> DataPoints { get; set; } = new List<DataPointDto>();
}

public class SumDto
{
    /// <summary>
    /// If the JSON omits this field, it keeps the enum's zero value.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("aggregationTemporality")]
    [Newtonsoft.Json.JsonProperty("aggregationTemporality")]
    public AggregationTemporality AggregationTemporality { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("isMonotonic")]
    [Newtonsoft.Json.JsonProperty("isMonotonic")]
    public bool IsMonotonic { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dataPoints")]
    [Newtonsoft.Json.JsonProperty("dataPoints")]
    public List<DataPointDto> DataPoints { get; set; } = new List<DataPointDto>();
}
public class DataPointDto
{
    [System.Text.Json.Serialization.JsonPropertyName("attributes")]
    [Newtonsoft.Json.JsonProperty("attributes")]
    public List<KeyValuePair<string, AnyValueDto>> Attributes { get; set; } = null!;

    /// <summary>
    /// Both timestamps are kept as text, so the full nanosecond count passes through unchanged and
    /// no numeric parsing happens here.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("startTimeUnixNano")]
    [Newtonsoft.Json.JsonProperty("startTimeUnixNano")]
    public string StartTimeUnixNano { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("timeUnixNano")]
    [Newtonsoft.Json.JsonProperty("timeUnixNano")]
    public string TimeUnixNano { get; set; } = null!;

    /// <summary>
    /// AsInt and AsDouble both exist on every point, and the unused one stays 0. A reader therefore
    /// cannot tell from these two fields alone which one carries the value.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("asInt")]
    [Newtonsoft.Json.JsonProperty("asInt")]
    public int AsInt { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("asDouble")]
    [Newtonsoft.Json.JsonProperty("asDouble")]
    public double AsDouble { get; set; }
}
/// <summary>
/// All four members are always present. An unset StringValue is null, while an unset number or flag
/// reads as 0 or false, the same as a real zero or false.
/// </summary>
public class AnyValueDto
{
    [System.Text.Json.Serialization.JsonPropertyName("stringValue")]
    [Newtonsoft.Json.JsonProperty("stringValue")]
    public string StringValue { get; set; } = null!;

    [System.Text.Json.Serialization.JsonPropertyName("intValue")]
    [Newtonsoft.Json.JsonProperty("intValue")]
    public int IntValue { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("doubleValue")]
    [Newtonsoft.Json.JsonProperty("doubleValue")]
    public double DoubleValue { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("boolValue")]
    [Newtonsoft.Json.JsonProperty("boolValue")]
    public bool BoolValue { get; set; }
}
