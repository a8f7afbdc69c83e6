/*
 * Carries one certificate entry of a system configuration as a JSON data object. Each property
 * carries both a Newtonsoft and a System.Text.Json name, so either serializer reads and writes the
 * same camelCase keys.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ConfigCertificateView
	{
        /// <summary>
        /// No converter attribute is set, so each serializer writes this enum with its own default
        /// enum handling.
        /// </summary>
        [JsonProperty("purpose")]
        [JsonPropertyName("purpose")]
        public ConfigCertificatePurposes Purpose { get; set; }

        [JsonProperty("formatTypeId")]
        [JsonPropertyName("formatTypeId")]
        public ConfigCertificateFormats FormatTypeId { get; set; }

        [JsonProperty("thumbprint")]
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonProperty("loadedFromStore")]
        [JsonPropertyName("loadedFromStore")]
        public bool LoadedFromStore { get; set; }

        [JsonProperty("value")]
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
