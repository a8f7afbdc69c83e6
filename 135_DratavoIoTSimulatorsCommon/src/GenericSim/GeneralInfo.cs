/*
 * Top-level device identity record: names, ids, firmware, memory size and a connected flag, plus
 * nested GeneralSettings and SystemInfo objects created by default. FromJson and ToJson use the
 * shared serializer options. Keys missing from the input keep the defaults set here.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class GeneralInfo
    {
        [JsonPropertyName("DeviceName")]
        public string deviceName { get; set; } = "Generic Thermal Simulator";

        [JsonPropertyName("DeviceId")]
        public string deviceId { get; set; } = "ec2d9ede-5fa0-4286-9ee4-f93f815c3c15";

        [JsonPropertyName("DeviceType")]
        public string deviceType { get; set; } = "DRATAVO@@RESTPrinterSimulator@@1";

        /// <summary>
        /// DateTime.Now converts implicitly to DateTimeOffset with the local offset. It runs
        /// whenever an instance is built, so a deserialized object whose JSON has no FirmwareDate
        /// gets the time of deserialization.
        /// </summary>
        [JsonPropertyName("FirmwareDate")]
        public DateTimeOffset? firmwareDate { get; set; } = DateTime.Now;

        [JsonPropertyName("Manufacturer")]
        public string manufacturer { get; set; } = "DRATAVO Inc.";

        [JsonPropertyName("Serial")]
        public string serial { get; set; } = "0f89f66c-c3a0-4555-af7f-e785db85698c";

        [JsonPropertyName("Firmware")]
        public string firmware { get; set; } = "1.1.10A";

        [JsonPropertyName("MemorySize")]
        public double? memorySize { get; set; } = 4096;

        [JsonPropertyName("FQDN")]
        public string fqdn { get; set; } = "";

        [JsonPropertyName("Connected")]
        public bool connected { get; set; } = true;

        /// <summary>
        /// general and systemInfo are created up front, so they are non-null by default. An
        /// explicit JSON null still replaces them with null.
        /// </summary>
        [JsonPropertyName("General")]
        public GeneralSettings general { get; set; } = new GeneralSettings();

        [JsonPropertyName("SystemInfo")]
        public SystemInfo systemInfo { get; set; } = new SystemInfo();

        public static GeneralInfo FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<GeneralInfo>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}
