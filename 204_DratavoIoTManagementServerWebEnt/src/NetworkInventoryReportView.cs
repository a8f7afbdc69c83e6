/*
 * Maps a stored inventory report into the JSON shape sent to web clients. Each property carries
 * both the Newtonsoft.Json and the System.Text.Json attribute, so either serializer writes and
 * reads the same camelCase keys. The model constructor copies the scalar fields and converts the
 * nested adapter selections and warnings through their own view constructors, while the
 * parameterless constructor is there for deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;


namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryReportView
    {
        public NetworkInventoryReportView() { }
        public NetworkInventoryReportView(InventoryReport model)
        {
            // A null model gives an object with every property left at its default (null) instead
            // of throwing.
            if (model is null)
            {
                return;
            }

            Id = model.Id;
            Name = model.Name;
            // The model's LastSearchStartedAt value is exposed under the key lastTimeSearchRun.
            LastTimeSearchRun = model.LastSearchStartedAt;
            LastUpdatedTime = model.LastUpdatedTime;
            // The null-conditional keeps a missing selection as null rather than an empty list,
            // and ToList builds the views once instead of rebuilding them on each enumeration.
            ProtocolAdapterSelection = model.ProtocolAdapterSelection?
                .Select(x => new InventoryReportProtocolAdapterConfigView(x)).ToList();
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
