/*
 * Reports the outcome of an inventory update to web clients by id and success flag, with an
 * optional list of error codes. The caller's list is stored as the same instance, and leaving it
 * out makes ErrorCodeList null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryUpdateResultView
    {
        public NetworkInventoryUpdateResultView() { }

        public NetworkInventoryUpdateResultView(int id, bool updateResult, List<ErrorCode> errorCodeList = null)
        {
            Id = id;
            UpdateResult = updateResult;
            ErrorCodeList = errorCodeList;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("updateResult")]
        [JsonPropertyName("updateResult")]
        public bool UpdateResult { get; set; }

        [JsonProperty("errorCodeList")]
        [JsonPropertyName("errorCodeList")]
        public List<ErrorCode> ErrorCodeList { get; set; }
    }
}
