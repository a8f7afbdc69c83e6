/*
 * Wraps an InventoryReportWarning as a serializable pair of adapter id and error code. The report,
 * search-start and statistics views all use this type for their warnings.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryReportWarningView
    {
        public NetworkInventoryReportWarningView()
        {
        }

        public NetworkInventoryReportWarningView(InventoryReportWarning? model)
        {
            // On a null model, ProtocolAdapterId stays null and ErrorCode keeps the enum's default
            // value, 0.
            if (model is null)
            {
                return;
            }

            ProtocolAdapterId = model.ProtocolAdapterId;
            // The ! only suppresses a nullability warning and adds no runtime check before the
            // cast.
            ErrorCode = (ErrorCode)model.ErrorCode!;
        }

        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int? ProtocolAdapterId { get; set; }

        [JsonProperty("errorCode")]
        [JsonPropertyName("errorCode")]
        public ErrorCode ErrorCode { get; set; }
    }
}
