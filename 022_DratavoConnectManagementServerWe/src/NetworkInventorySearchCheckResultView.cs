/*
 * Converts an InventoryCheckSearchResult into a view that reports whether a search can start and
 * which protocol adapters are unavailable. A null model leaves CanBestarted false and the list
 * null.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventorySearchCheckResultView
    {
        public NetworkInventorySearchCheckResultView()
        {
        }

        public NetworkInventorySearchCheckResultView(InventoryCheckSearchResult? model)
        {
            if (model is null)
            {
                return;
            }

            CanBestarted = model.CanBestarted;
            // There is no ToList here, so UnavailableProtocolAdapters holds a deferred projection.
            // Each enumeration, including the one the serializer does, creates new config views
            // from the model's collection.
            UnavailableProtocolAdapters = model.UnavailableProtocolAdapters?.Select(x => new InventoryReportProtocolAdapterConfigView(x));
        }

        [JsonProperty("canBestarted")]
        [JsonPropertyName("canBestarted")]
        public bool CanBestarted { get; set; }

        [JsonProperty("unavailableProtocolAdapters")]
        [JsonPropertyName("unavailableProtocolAdapters")]
        public IEnumerable<InventoryReportProtocolAdapterConfigView> UnavailableProtocolAdapters { get; set; }
    }
}
