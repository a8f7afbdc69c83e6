/*
 * Holds the ZQ-model simulator's device state as a subclass of State. Each property is bound
 * through JsonPropertyName to a hyphenated key such as "power-sleep-timeout" and starts with a
 * default value. Every value is a string, numeric ones included.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    public class StateZq : State
    {
        /// <summary>
        ///  • 96 character maximum: alpha -numeric, dash, underscore,space, percentage.Read - only field
        ///  • Full model name should be separated by dashes- example : “ZT600 - R- 203DPI”
        ///  reformat : "R203dpi"
        /// </summary>
        [JsonPropertyName("device-product_name")]
        public string device_product_name { set; get; } = "ZQ610 Simulator";
        
        /// <summary>
        /// Gives State callers the product name from the serialized device_product_name, so setting
        /// that JSON key changes what this override returns.
        /// </summary>
        public override string GetDeviceProductName()
        {
            return device_product_name;
        }

        [JsonPropertyName("device-rewinder_installed")]
        public string device_rewinder_installed { set; get; } = "no";

        [JsonPropertyName("display-backlight")]
        public string display_backlight { set; get; } = "on";

        [JsonPropertyName("display-backlight_on_time")]
        public string display_backlight_on_time { set; get; } = "750";


        /// <summary>
        /// Numeric settings such as this one and the percent below are strings, so "0" or "65"
        /// round-trip as JSON strings, not numbers.
        /// </summary>
        [JsonPropertyName("power-sleep-enable")]
        public string power_sleep_enable { set; get; } = "on";


        [JsonPropertyName("power-sleep-timeout")]
        public string power_sleep_timeout { set; get; } = "0";


        [JsonPropertyName("power-sleep-cradle")]
        public string power_sleep_cradle { set; get; } = "enabled";


        [JsonPropertyName("power-sleep-unassociated")]
        public string power_sleep_unassociated { set; get; } = "on";


        [JsonPropertyName("power-inactivity_timeout")]
        public string power_inactivity_timeout { set; get; } = "0";


        [JsonPropertyName("power-percent_full")]
        public string power_percent_full { set; get; } = "65";


        [JsonPropertyName("power-wake-radio")]
        public string power_wake_radio { set; get; } = "off";

    }

    
}
