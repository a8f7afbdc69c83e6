/*
 * Converts an InventoryReport entity into a view that serializes to JSON. It renames
 * LastSearchStartedAt to LastTimeSearchRun and wraps the nested adapter selections and warnings in
 * their own view types. Each property carries both a Newtonsoft and a System.Text.Json name
 * attribute, so either serializer writes the same camelCase keys.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryReportView
    {
        public NetworkInventoryReportView()
        {
        }

        public NetworkInventoryReportView(InventoryReport model)
        {
            // A null model returns early, so the result matches the parameterless constructor:
            // every property stays null.
            if (model is null)
            {
                return;
            }

            Id = model.Id;
            Name = model.Name;
            LastTimeSearchRun = model.LastSearchStartedAt;
            LastUpdatedTime = model.LastUpdatedTime;

            // The null-conditional keeps a missing source collection null rather than empty.
            // ToList materialises the projection, so the views are built once instead of on every
            // enumeration.
            ProtocolAdapterSelection = model.ProtocolAdapterSelection?.Select(x => new InventoryReportProtocolAdapterConfigView(x)).ToList();

            Warnings = model.Warnings?.Select(x => new NetworkInventoryReportWarningView(x)).ToList();
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("protocolAdapterSelection")]
        [JsonPropertyName("protocolAdapterSelection")]
        public IEnumerable<InventoryReportProtocolAdapterConfigView> ProtocolAdapterSelection { get; set; }

        [JsonProperty("lastTimeSearchRun")]
        [JsonPropertyName("lastTimeSearchRun")]
        public DateTimeOffset? LastTimeSearchRun { get; set; }

        [JsonProperty("lastUpdatedTime")]
        [JsonPropertyName("lastUpdatedTime")]
        public DateTimeOffset? LastUpdatedTime { get; set; }

        [JsonProperty("warnings")]
        [JsonPropertyName("warnings")]
        public IEnumerable<NetworkInventoryReportWarningView> Warnings { get; set; }
    }
}
