/*
 * Carries one device property's history over JSON: the device, the property name, a bucket count
 * and interval, and a list of timestamped values. Every property has the same camelCase wire name
 * under both Newtonsoft.Json and System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.ReportEntities
{
    public class PropertyHistoryView
    {
        [JsonProperty("deviceId")] // For Newtonsoft.Json
        [JsonPropertyName("deviceId")] // For System.Text.Json
        public int DeviceId { get; set; }

        [JsonProperty("propertyName")] // For Newtonsoft.Json
        [JsonPropertyName("propertyName")] // For System.Text.Json
        public string PropertyName { get; set; }

        [JsonProperty("numBuckets")] // For Newtonsoft.Json
        [JsonPropertyName("numBuckets")] // For System.Text.Json
        public int NumBuckets { get; set; }

        [JsonProperty("bucketTimeInterval")] // For Newtonsoft.Json
        [JsonPropertyName("bucketTimeInterval")] // For System.Text.Json
        public string BucketTimeInterval { get; set; }

        [JsonProperty("data")] // For Newtonsoft.Json
        [JsonPropertyName("data")] // For System.Text.Json
        public List<DataItem> Data { get; set; }

    }

    /// <summary>
    /// One sample in the history. It uses public fields with no name attributes, so Newtonsoft.Json
    /// writes them under their own names, "timestamp" and "value".
    /// </summary>
    public class DataItem
    {
        public DateTimeOffset timestamp;
        /// <summary>
        /// The value is held as text, so a sample of any property type passes through unchanged.
        /// </summary>
        public string value;
    }
}
