/*
 * Builds a serializable summary of inventory counts from an InventoryStatistics entity. Warnings
 * come in as a separate argument and are wrapped in NetworkInventoryReportWarningView objects. The
 * counts, the date of the previous search and the warnings are copied as they are, and nothing is
 * computed or checked for consistency between them.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryStatisticsView
    {
        public NetworkInventoryStatisticsView()
        {
        }

        /// <summary>
        /// Warnings are only read after the null check, so a null model drops any warnings that
        /// were passed and leaves every count at 0.
        /// </summary>
        public NetworkInventoryStatisticsView(InventoryStatistics? model, IEnumerable<InventoryReportWarning> warnings)
        {
            if (model is null)
            {
                return;
            }

            TotalDevicesCount = model.TotalDevicesCount;
            FoundDevicesCount = model.FoundDevicesCount;
            NewDevicesCount = model.NewDevicesCount;
            ManufacturersCount = model.ManufacturersCount;
            ModelsCount = model.ModelsCount;
            // Nullable, so a null value passes through as null when no earlier search date is
            // recorded.
            PreviouseSearchDate = model.PreviouseSearchDate;
            // A null warnings argument leaves Warnings null rather than empty.
            Warnings = warnings?.Select(x => new NetworkInventoryReportWarningView(x)).ToList();
        }

        [JsonProperty("totalDevicesCount")]
        [JsonPropertyName("totalDevicesCount")]
        public int TotalDevicesCount { get; set; }

        /// <summary>
        /// The JSON key is "fundDevicesCount", which differs from the property name. Clients
        /// reading or sending this field must use the key exactly as written.
        /// </summary>
        [JsonProperty("fundDevicesCount")]
        [JsonPropertyName("fundDevicesCount")]
        public int FoundDevicesCount { get; set; }

        [JsonProperty("newDevicesCount")]
        [JsonPropertyName("newDevicesCount")]
        public int NewDevicesCount { get; set; }

        [JsonProperty("previouseSearchDate")]
        [JsonPropertyName("previouseSearchDate")]
        public DateTimeOffset? PreviouseSearchDate { get; set; }

        [JsonProperty("modelsCount")]
        [JsonPropertyName("modelsCount")]
        public int ModelsCount { get; set; }

        [JsonProperty("manufacturersCount")]
        [JsonPropertyName("manufacturersCount")]
        public int ManufacturersCount { get; set; }

        [JsonProperty("warnings")]
        [JsonPropertyName("warnings")]
        public IEnumerable<NetworkInventoryReportWarningView> Warnings { get; set; }
    }
}
