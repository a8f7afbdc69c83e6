/*
 * Defines the failure rows reported by stored-property bulk imports, and closes the generic
 * BulkImportStoredPropertiesResponse over each row type. This gives one non-generic response class
 * for the definitions import and one for the values import. A values-import failure row is filled
 * through its constructor, which copies every argument into a settable property. Its error code is
 * written as the enum member name under both JSON libraries.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JsonStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

/// <summary>
/// Empty subclass that only fixes the generic response to definition-import failure rows.
/// </summary>
public class BulkImportStoredPropertiesResponseOfFailedImportPropertyDefinitionsTypeLevelRow : BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsTypeLevelRow>
{
}

public class FailedImportTypeLevelPropertyValuesRow : IImportFailedRow
{
    /// <summary>
    /// Takes every column of the failed row plus the reason it failed. With no parameterless
    /// constructor, a deserializer must bind JSON keys to these parameters by name.
    /// </summary>
    public FailedImportTypeLevelPropertyValuesRow(int rowNum,
                                                  string serialNumber,
                                                  string deviceTypeName,
                                                  string propertyName,
                                                  string propertyValue,
                                                  PropertyType propertyType,
                                                  BulkImportValuesErrorCode valuesErrorCode)
    {
        RowNum = rowNum;
        SerialNumber = serialNumber;
        DeviceTypeName = deviceTypeName;
        PropertyName = propertyName;
        PropertyValue = propertyValue;
        PropertyType = propertyType;
        ValuesErrorCode = valuesErrorCode;
    }

    [JsonPropertyName("rowNum")]
    [JsonProperty("rowNum")]
    public int RowNum { get; set; }

    [JsonPropertyName("serialNumber")]
    [JsonProperty("serialNumber")]
    public string SerialNumber { get; set; }

    [JsonPropertyName("deviceTypeName")]
    [JsonProperty("deviceTypeName")]
    public string DeviceTypeName { get; set; }

    [JsonPropertyName("propertyName")]
    [JsonProperty("propertyName")]
    public string PropertyName { get; set; }

    [JsonPropertyName("propertyValue")]
    [JsonProperty("propertyValue")]
    public string PropertyValue { get; set; }

    [JsonPropertyName("propertyType")]
    [JsonProperty("propertyType")]
    public PropertyType PropertyType { get; set; }

    /// <summary>
    /// StringEnumConverter for Newtonsoft and JsonStringEnumConverter for System.Text.Json both
    /// emit the member name instead of its integer. The key is errorCode, although the property is
    /// ValuesErrorCode.
    /// </summary>
    [JsonPropertyName("errorCode")]
    [JsonProperty("errorCode")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public BulkImportValuesErrorCode ValuesErrorCode { get; set; }
}

/// <summary>
/// Same pattern as above, closed over value-import failure rows.
/// </summary>
public class BulkImportStoredPropertiesResponseOfFailedImportPropertyValuesRow : BulkImportStoredPropertiesResponse<FailedImportTypeLevelPropertyValuesRow>
{
}
