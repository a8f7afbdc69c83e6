/*
 * Builds the web view of inventory statistics from a statistics model and a warning list passed in
 * separately. It copies the total, found and new device counts, the manufacturer and model counts,
 * and the previous search date. The warnings come from the second argument, not from the model,
 * and are converted with the same warning view used by the report and search-start views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryStatisticsView
    {
        public NetworkInventoryStatisticsView() { }
        public NetworkInventoryStatisticsView(
            InventoryStatistics model,
            IEnumerable<InventoryReportWarning> warnings)
        {
            // A null model returns before anything else is read, so even a non-null warnings
            // argument is ignored and Warnings stays null.
            if (model is null)
            {
                return;
            }

            TotalDevicesCount = model.TotalDevicesCount;
            FoundDevicesCount = model.FoundDevicesCount;
            NewDevicesCount = model.NewDevicesCount;
            ManufacturersCount = model.ManufacturersCount;
            ModelsCount = model.ModelsCount;
            PreviouseSearchDate = model.PreviouseSearchDate;
            // Same outcome as the ?. form used in the other views: null in gives null out,
            // otherwise a list of views built once.
            Warnings = warnings is not null
                ? warnings.Select(x => new NetworkInventoryReportWarningView(x)).ToList()
                : null;
        }

        [JsonProperty("totalDevicesCount")]
        [JsonPropertyName("totalDevicesCount")]
        public int TotalDevicesCount { get; set; }

        /// <summary>
        /// The serialized key is fundDevicesCount while the property is FoundDevicesCount, so
        /// clients must use that exact key.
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
