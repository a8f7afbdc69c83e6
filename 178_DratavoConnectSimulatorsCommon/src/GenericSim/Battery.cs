using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// Battery readings with preset defaults; every numeric field is nullable so a JSON document
    /// may omit or null it.
    /// </summary>
    public class Battery
    {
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

        /// <summary>
        /// Defaults to the local time at creation, so each new instance reports a different date.
        /// </summary>
        [JsonPropertyName("ManufacturingDate")]
        public DateTimeOffset? manufacturingDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Every instance shares this serial number unless it is overwritten.
        /// </summary>
        [JsonPropertyName("SerialNumber")]
        public string serialNumber { get; set; } = "HF45-435A-eABD-HREA";

        /// <summary>
        /// Returns null when the JSON is the literal null.
        /// </summary>
        public static Battery? FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Battery>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }
    }
}
