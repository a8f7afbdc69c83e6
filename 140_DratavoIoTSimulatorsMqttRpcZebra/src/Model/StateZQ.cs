/*
 * Extends State with the ZQ model's product name and its extra rewinder, display and power
 * settings, all held as text with preset defaults. GetDeviceProductName returns the product name,
 * so code holding a plain State can read it without casting.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    public class StateZq : State
    {
        /// <summary>
        /// This uses the same JSON name as the field in StateZd, so a device-product_name query
        /// works on either model.
        /// </summary>
        [JsonPropertyName("device-product_name")]
        public string device_product_name { get; set; } = "ZQ610 Simulator";

        [JsonPropertyName("device-rewinder_installed")]
        public string device_rewinder_installed { get; set; } = "no";

        [JsonPropertyName("display-backlight")]
        public string display_backlight { get; set; } = "on";

        [JsonPropertyName("display-backlight_on_time")]
        public string display_backlight_on_time { get; set; } = "750";

        [JsonPropertyName("power-sleep-enable")]
        public string power_sleep_enable { get; set; } = "on";

        [JsonPropertyName("power-sleep-timeout")]
        public string power_sleep_timeout { get; set; } = "0";

        [JsonPropertyName("power-sleep-cradle")]
        public string power_sleep_cradle { get; set; } = "enabled";

        [JsonPropertyName("power-sleep-unassociated")]
        public string power_sleep_unassociated { get; set; } = "on";

        [JsonPropertyName("power-inactivity_timeout")]
        public string power_inactivity_timeout { get; set; } = "0";

        /// <summary>
        /// The battery level is digit text; "65" stays as it is unless a settings change writes a
        /// new value.
        /// </summary>
        [JsonPropertyName("power-percent_full")]
        public string power_percent_full { get; set; } = "65";

        [JsonPropertyName("power-wake-radio")]
        public string power_wake_radio { get; set; } = "off";

        public override string GetDeviceProductName() => device_product_name;
    }
}
