/*
 * Pairs a device id and timestamp with that device's property values as a JSON view, built only
 * through its three-argument constructor.
 */
using System;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities {
    public class HistoricalDataEntryView {
        public HistoricalDataEntryView(List<PropertyLiteView> properties, DateTimeOffset time, int deviceId) {
            // Keeps the caller's list reference, so later edits to that list appear in this view.
            Properties = properties;
            Time = time;
            DeviceId = deviceId;
        }

        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public List<PropertyLiteView> Properties { get; set; }

        [JsonProperty("time")]
        [JsonPropertyName("time")]
        public DateTimeOffset Time { get; set; }

        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public int DeviceId { get; set; }
    }  
}
