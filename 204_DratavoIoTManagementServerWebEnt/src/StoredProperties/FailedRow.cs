using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.IoT.Common.Definitions.DataTypes;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Failed rows as a part of the bulk import error description.
    /// </summary>
    public class FailedRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedRow"/> class.
        /// </summary>
        /// <param name="rowNum">Row number.</param>
        /// <param name="serialNumber">Device serial number.</param>
        /// <param name="deviceTypeName">Device type name.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">Property value.</param>
        /// <param name="propertyType">Property type.</param>
        /// <param name="errorCode">Bulk Import Error Code.</param>
        public FailedRow(int rowNum, string serialNumber, string deviceTypeName, string propertyName, string propertyValue, PropertyType propertyType, BulkImportErrorCode errorCode)
        {
            // Stores the row details as given, with no validation, so the portal can point to the
            // row that failed.
            RowNum = rowNum;
            SerialNumber = serialNumber;
            DeviceTypeName = deviceTypeName;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
            PropertyType = propertyType;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Row number.
        /// </summary>
        [JsonPropertyName("rowNum")]
        [JsonProperty("rowNum")]
        public int RowNum { get; set; }

        /// <summary>
        /// Device serial number.
        /// </summary>
        [JsonPropertyName("serialNumber")]
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Device type name.
        /// </summary>
        [JsonPropertyName("deviceTypeName")]
        [JsonProperty("deviceTypeName")]
        public string DeviceTypeName { get; set; }

        /// <summary>
        /// Property name.
        /// </summary>
        [JsonPropertyName("propertyName")]
        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// Property value.
        /// </summary>
        [JsonPropertyName("propertyValue")]
        [JsonProperty("propertyValue")]
        public string PropertyValue { get; set; }

        /// <summary>
        /// Property type.
        /// </summary>
        [JsonPropertyName("propertyType")]
        [JsonProperty("propertyType")]
        public PropertyType PropertyType { get; set; }

        /// <summary>
        /// Bulk import error code.
        /// </summary>
        [JsonPropertyName("errorCode")]
        [JsonProperty("errorCode")]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public BulkImportErrorCode ErrorCode { get; set; }
    }
}
