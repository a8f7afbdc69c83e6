/*
 * Describes the simulated battery section of a device state with preset defaults, and converts it
 * to and from JSON through the shared serializer options. Deserialization starts from a new
 * instance, so properties absent from the input keep these defaults, while properties set to null
 * are left out when written.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Battery
    {
        public static Battery FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Battery>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);

        [JsonPropertyName("Current")]
        public double? current { get; set; } = 100;

        [JsonPropertyName("Voltage")]
        public double? voltage { get; set; } = 1.5;

        [JsonPropertyName("TargetTemperature")]
        public double? targetTemperature { get; set; } = 30;

        [JsonPropertyName("CycleCount")]
        public double? cycleCount { get; set; } = 1000;

        [JsonPropertyName("ChargeLevel")]
        public BatteryLevel? chargeLevel { get; set; } = BatteryLevel.FULL;

        [JsonPropertyName("Health")]
        public BatteryHealth? health { get; set; } = BatteryHealth.DEVICE_BATTERY_HEALTH_GOOD;

        [JsonPropertyName("FullCap")]
        public double? fullCap { get; set; } = 50000;

        [JsonPropertyName("DesignCap")]
        public double? designCap { get; set; } = 40000;

        [JsonPropertyName("ManufacturingDate")]
        public DateTimeOffset? manufacturingDate { get; set; } = DateTime.Now;

        [JsonPropertyName("SerialNumber")]
        public string serialNumber { get; set; } = "HF45-435A-eABD-HREA";
    }
}
