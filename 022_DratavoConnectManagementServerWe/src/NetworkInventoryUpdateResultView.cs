/*
 * Carries the outcome of an inventory update: the Id it applies to, a success flag and an optional
 * list of error codes. The parameterless constructor exists for deserialization, and the
 * three-argument one is for building results in code.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryUpdateResultView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("updateResult")]
        [JsonPropertyName("updateResult")]
        public bool UpdateResult { get; set; }

        [JsonProperty("errorCodeList")]
        [JsonPropertyName("errorCodeList")]
        public List<ErrorCode> ErrorCodeList { get; set; }

        public NetworkInventoryUpdateResultView()
        {   
        }

        /// <summary>
        /// errorCodeList defaults to null, so a result created without it has ErrorCodeList null
        /// rather than an empty list.
        /// </summary>
        public NetworkInventoryUpdateResultView(int id, bool updateResult, List<ErrorCode> errorCodeList = null)
        {
            Id = id;
            UpdateResult = updateResult;
            ErrorCodeList = errorCodeList;
        }
    }
}
