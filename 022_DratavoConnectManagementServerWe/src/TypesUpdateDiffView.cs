/*
 * Pairs a device type's id and name with its TypesUpdateResult, so all three serialize as one JSON
 * object under the same names in both libraries.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class TypesUpdateDiffView
    {

        /// <summary>
        /// Lets a serializer create an empty instance and fill the three properties through their
        /// setters. The other constructor sets all three at once.
        /// </summary>
        public TypesUpdateDiffView() { }

        public TypesUpdateDiffView(string deviceTypeId, string deviceTypeName, TypesUpdateResult typesUpdateResult)
        {
            DeviceTypeId = deviceTypeId;
            DeviceTypeName = deviceTypeName;
            TypesUpdateResult = typesUpdateResult;
        }

        [Newtonsoft.Json.JsonProperty("deviceTypeId")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeId")]
        public string DeviceTypeId { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceTypeName")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeName")]
        public string DeviceTypeName { get; set; }

        [Newtonsoft.Json.JsonProperty("typesUpdateResult")]
        [System.Text.Json.Serialization.JsonPropertyName("typesUpdateResult")]
        public TypesUpdateResult TypesUpdateResult { get; set; }
    }
}
