/*
 * Carries product information for a web client: a version string, an optional license end date and
 * device limit, and the approved device count, each with the same JSON name under Newtonsoft.Json
 * and System.Text.Json.
 */
using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class DratavoProductInformationView
    {
        [JsonProperty("productVersion")]
        [JsonPropertyName("productVersion")]
        public string ProductVersion { get; set; }

        [JsonProperty("licenseEndDate")]
        [JsonPropertyName("licenseEndDate")]
        public DateTimeOffset? LicenseEndDate { get; set; }

        /// <summary>
        /// Nullable, so an unset limit serializes as JSON null rather than 0.
        /// </summary>
        [JsonProperty("deviceLimit")]
        [JsonPropertyName("deviceLimit")]
        public int? DeviceLimit { get; set; }

        [JsonProperty("approvedDeviceCount")]
        [JsonPropertyName("approvedDeviceCount")]
        public int ApprovedDeviceCount { get; set; }
    }
}
