/*
 * Describes one row of a stored-property definition import that failed. It echoes the row's
 * columns together with the row number and an error code. Every column except the row number is a
 * plain string, so a value is reported even when it doesn't match its intended type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JsonStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

public class FailedImportPropertyDefinitionsTypeLevelRow : IImportFailedRow
{
    [JsonPropertyName("rowNum")]
    [JsonProperty("rowNum")]
    public int RowNum { get; set; }

    [JsonPropertyName("name")]
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// A single string rather than a list, so it carries the device-type cell as one piece of text.
    /// </summary>
    [JsonPropertyName("deviceTypes")]
    [JsonProperty("deviceTypes")]
    public string DeviceTypes { get; set; }

    [JsonPropertyName("dataType")]
    [JsonProperty("dataType")]
    public string DataType { get; set; }

    [JsonPropertyName("actionName")]
    [JsonProperty("actionName")]
    public string ActionName { get; set; }

    [JsonPropertyName("restrictionType")]
    [JsonProperty("restrictionType")]
    public string RestrictionType { get; set; }

    [JsonPropertyName("restrictionValues")]
    [JsonProperty("restrictionValues")]
    public string RestrictionValues { get; set; }

    [JsonPropertyName("units")]
    [JsonProperty("units")]
    public string Units { get; set; }

    [JsonPropertyName("initialValue")]
    [JsonProperty("initialValue")]
    public string InitialValue { get; set; }

    /// <summary>
    /// Serialized as the enum member name under both libraries, through their string-enum
    /// converters.
    /// </summary>
    [JsonPropertyName("errorCode")]
    [JsonProperty("errorCode")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ErrorCode ErrorCode { get; set; }
}
