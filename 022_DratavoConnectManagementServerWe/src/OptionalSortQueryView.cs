using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Used for deserialising JSON string into sort query properties, when exporting database as a file
    /// </summary>
    public class OptionalSortQueryView
    {
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        [JsonProperty("isSortAscending")]
        [JsonPropertyName("isSortAscending")]
        public bool IsSortAscending { get; set; }

        [JsonProperty("isDeviceStateProperty")]
        [JsonPropertyName("isDeviceStateProperty")]
        public bool IsDeviceStateProperty { get; set; }

        /// <summary>
        /// Returns only one of two fixed keywords. A missing isSortAscending reads as false, giving
        /// DESC.
        /// </summary>
        public string GetSortDirForSQL()
        {
            return IsSortAscending ? "ASC" : "DESC";
        }
    }
}
