/*
 * Carries product facts to web clients: the version string, the license end date, the device limit
 * and the approved device count, each with the same JSON name for Newtonsoft.Json and
 * System.Text.Json.
 */
using Newtonsoft.Json;
using System;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DratavoProductInformationView
    {
        [JsonProperty("productVersion")]
        [JsonPropertyName("productVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// This property and DeviceLimit are nullable, so either can be null in the JSON, while
        /// ApprovedDeviceCount always carries a number.
        /// </summary>
        [JsonProperty("licenseEndDate")]
        [JsonPropertyName("licenseEndDate")]
        public DateTimeOffset? LicenseEndDate { get; set; }

        [JsonProperty("deviceLimit")]
        [JsonPropertyName("deviceLimit")]
        public int? DeviceLimit { get; set; }

        [JsonProperty("approvedDeviceCount")]
        [JsonPropertyName("approvedDeviceCount")]
        public int ApprovedDeviceCount { get; set; }
    }
}
