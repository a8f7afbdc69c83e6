/*
 * Converts a stored inventory warning into its web form by pairing the adapter id with an error
 * code translated to the web-layer ErrorCode enum. A null model leaves both properties at their
 * defaults.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryReportWarningView
    {
        public NetworkInventoryReportWarningView() { }
        public NetworkInventoryReportWarningView(InventoryReportWarning model)
        {
            if (model is null)
            {
                return;
            }

            ProtocolAdapterId = model.ProtocolAdapterId;
            // The cast goes by numeric value, not by member name, so the two enums must keep
            // matching numbers; a value with no matching member passes through unnamed.
            ErrorCode = (WebEntities.ErrorCode) model.ErrorCode;
        }

        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int? ProtocolAdapterId { get; set; }

        [JsonProperty("errorCode")]
        [JsonPropertyName("errorCode")]
        public ErrorCode ErrorCode { get; set; }
    }
}
