/*
 * Holds identity and firmware details for the simulated device with preset defaults, several of
 * which Device replaces: deviceId, firmware and serial in its constructor, deviceType and fqdn in
 * InitDevice.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class GeneralInfo
    {
        [JsonPropertyName("DeviceName")]
        public string deviceName { get; set; } = "Generic Thermal Simulator";

        [JsonPropertyName("DeviceId")]
        public string deviceId { get; set; } = "ec2d9ede-5fa0-4286-9ee4-f93f815c3c15";

        [JsonPropertyName("DeviceType")]
        public string deviceType { get; set; } = "DRATAVO@@RESTPrinterSimulator@@1";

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

        /// <summary>
        /// Unlike the other fields this bool is not nullable, so the shared options always write
        /// it, even when false.
        /// </summary>
        [JsonPropertyName("Connected")]
        public bool connected { get; set; } = true;

        public static GeneralInfo FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<GeneralInfo>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
