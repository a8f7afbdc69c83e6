/*
 * Adds the ZD model's product name to State and returns it from GetDeviceProductName.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    public class StateZd : State
    {
        /// <summary>
        /// Changing this default changes what GetDeviceProductName reports.
        /// </summary>
        [JsonPropertyName("device-product_name")]
        public string device_product_name { get; set; } = "ZD510 Simulator";

        public override string GetDeviceProductName() => device_product_name;
    }
}
