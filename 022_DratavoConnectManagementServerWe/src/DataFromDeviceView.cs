/*
 * Describes a stored file: its name, id, purpose, optional rule, size, upload time and uploader,
 * URL, and optional user id.
 */
using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DataFromDeviceView
    {
        [JsonProperty("fileName")]
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("purpose")]
        [JsonPropertyName("purpose")]
        public string Purpose { get; set; }

        /// <summary>
        /// Nullable, so a file with no associated rule carries a null ruleId. UserId below follows
        /// the same pattern.
        /// </summary>
        [JsonProperty("ruleId")]
        [JsonPropertyName("ruleId")]
        public int? RuleId { get; set; }

        /// <summary>
        /// Held as a long so that file sizes beyond the int range still fit.
        /// </summary>
        [JsonProperty("size")]
        [JsonPropertyName("size")]
        public long Size { get; set; }

        [JsonProperty("uploadedOn")]
        [JsonPropertyName("uploadedOn")]
        public DateTimeOffset UploadedOn { get; set; }

        [JsonProperty("uploadedBy")]
        [JsonPropertyName("uploadedBy")]
        public string UploadedBy { get; set; }

        [JsonProperty("url")]
        [JsonPropertyName("url")]
        public string Url { get; set; }

        [JsonProperty("userId")]
        [JsonPropertyName("userId")]
        public int? UserId { get; set; }
    }
}
