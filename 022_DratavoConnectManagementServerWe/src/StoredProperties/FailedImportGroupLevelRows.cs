namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JsonStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

/// <summary>
/// One failed row of a group-level property value import, keyed by the group's full path and the
/// property name.
/// </summary>
public class FailedImportGroupLevelPropertyValuesRow : IImportFailedRow
{
    public FailedImportGroupLevelPropertyValuesRow(int rowNum,
                                                   string groupFullPath,
                                                   string propertyName,
                                                   string propertyValue,
                                                   PropertyType propertyType,
                                                   BulkImportValuesErrorCode valuesErrorCode)
    {
        RowNum = rowNum;
        GroupFullPath = groupFullPath;
        PropertyName = propertyName;
        PropertyValue = propertyValue;
        PropertyType = propertyType;
        ValuesErrorCode = valuesErrorCode;
    }

    /// <summary>
    /// Both serializers' attributes give the same names, so the row serializes alike with either
    /// one.
    /// </summary>
    [JsonPropertyName("rowNum")]
    [JsonProperty("rowNum")]
    public int RowNum { get; set; }

    [JsonPropertyName("groupFullPath")]
    [JsonProperty("groupFullPath")]
    public string GroupFullPath { get; set; }

    [JsonPropertyName("propertyName")]
    [JsonProperty("propertyName")]
    public string PropertyName { get; set; }

    [JsonPropertyName("propertyValue")]
    [JsonProperty("propertyValue")]
    public string PropertyValue { get; set; }

    /// <summary>
    /// Unlike the error code, this enum carries no string converter of its own.
    /// </summary>
    [JsonPropertyName("propertyType")]
    [JsonProperty("propertyType")]
    public PropertyType PropertyType { get; set; }

    /// <summary>
    /// The error code is written as the enum member's name by both serializers, so renaming a
    /// member changes the output.
    /// </summary>
    [JsonPropertyName("errorCode")]
    [JsonProperty("errorCode")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public BulkImportValuesErrorCode ValuesErrorCode { get; set; }
}

/// <summary>
/// One row of a group-level property definition import that failed, echoing the submitted columns
/// as strings.
/// </summary>
public class FailedImportPropertyDefinitionsGroupLevelRow : IImportFailedRow
{
    /// <summary>
    /// Without a constructor, every column is set through the properties.
    /// </summary>
    [JsonPropertyName("rowNum")]
    [JsonProperty("rowNum")]
    public int RowNum { get; set; }

    [JsonPropertyName("name")]
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonPropertyName("dataType")]
    [JsonProperty("dataType")]
    public string DataType { get; set; }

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

    [JsonPropertyName("ambiguityResolution")]
    [JsonProperty("ambiguityResolution")]
    public string AmbiguityResolution { get; set; }

    /// <summary>
    /// The error code is written as the enum member's name by both serializers, so renaming a
    /// member changes the output.
    /// </summary>
    [JsonPropertyName("errorCode")]
    [JsonProperty("errorCode")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public ErrorCode ErrorCode { get; set; }
}

/// <summary>
/// Concrete response type for failed group-level property value rows.
/// </summary>
public class BulkImportStoredPropertiesResponseOfFailedImportGroupLevelPropertyValuesRow : BulkImportStoredPropertiesResponse<FailedImportGroupLevelPropertyValuesRow>
{
}

/// <summary>
/// Concrete response type for failed group-level property definition rows.
/// </summary>
public class BulkImportStoredPropertiesResponseOfFailedImportPropertyDefinitionsGroupLevelRow : BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsGroupLevelRow>
{
}
