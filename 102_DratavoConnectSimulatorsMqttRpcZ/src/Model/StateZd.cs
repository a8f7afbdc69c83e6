using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    /// <summary>
    /// State for the ZD510 model, which adds only its product name.
    /// </summary>
    public class StateZd : State
    {
        /// <summary>
        ///  • 96 character maximum: alpha -numeric, dash, underscore,space, percentage.Read - only field
        ///  • Full model name should be separated by dashes- example : “ZT600 - R- 203DPI”
        ///  reformat : "R203dpi"
        /// </summary>
        [JsonPropertyName("device-product_name")]
        public string device_product_name { set; get; } = "ZD510 Simulator";

        /// <summary>
        /// Returns the subclass field, so a value that was deserialized or assigned is reflected
        /// here.
        /// </summary>
        public override string GetDeviceProductName()
        {
            return device_product_name;
        }
    }

    
}
