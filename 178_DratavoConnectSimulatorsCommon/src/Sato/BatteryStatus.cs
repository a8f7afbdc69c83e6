/*
 * Serializable battery report for the simulated printer: charge flags, cycle count, text health
 * and charging states, and a numeric level.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class BatteryStatus
    {
        /// <summary>
        /// Indicates whether the charge will motivate a device power off once completed
        /// </summary>
        [JsonPropertyName("fullChgPwrOff")]
        public bool FullChgPwrOff { get; set; }

        [JsonPropertyName("ecoCharge")]
        public bool EcoCharge { get; set; }

        [JsonPropertyName("cycleCount")]
        public int CycleCount { get; set; }

        /// <summary>
        /// Health, HealthState and ChargingState default to the literal "Unknown", so a new device
        /// reports text rather than null.
        /// </summary>
        [JsonPropertyName("health")]
        public string Health { get; set; } = "Unknown";

        [JsonPropertyName("healthState")]
        public string HealthState { get; set; } = "Unknown";

        [JsonPropertyName("chargingState")]
        public string ChargingState { get; set; } = "Unknown";

        /// <summary>
        /// Starts full at 100, and SatoDevice.SendDeviceErrorConditionAlert toggles this value
        /// between 0 and 100.
        /// </summary>
        [JsonPropertyName("batteryLevel")]
        public double BatteryLevel { get; set; } = 100;


    }
}
