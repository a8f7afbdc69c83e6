/*
 * Telrivia device model types that System.Text.Json maps to and from the JSON names given by
 * JsonPropertyName. Property initializers give each new object default values, and these remain
 * for any field that the mapping code or incoming JSON does not set.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
    /// <summary>
    /// The body nested under the "success" key, so {"success": {"subscriber_id": ..., "msg": ...}}
    /// fills ChannelSubscriberResponseRoot.
    /// </summary>
    public class ChannelSubscriberResponseBody
    {
        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("msg")]
        public string Message { get; set; }
    }

    public class ChannelSubscriberResponseRoot
    {
        [JsonPropertyName("success")]
        public ChannelSubscriberResponseBody ChannelSubscriberResponseBody { get; set; }
    }

    /// <summary>
    /// Life and Head1 are double, and MapTelriviaToBluetooth casts them to int, dropping the
    /// fraction. Head2, Cutter and Head3 are already int.
    /// </summary>
    public class Counters
    {
        [JsonPropertyName("life")]
        public double Life { get; set; } = 8014.45833333;

        [JsonPropertyName("head1")]
        public double Head1 { get; set; } = 8014.45833333;

        [JsonPropertyName("head2")]
        public int Head2 { get; set; } = 0;

        [JsonPropertyName("cutter")]
        public int Cutter { get; set; } = 52;

        [JsonPropertyName("head3")]
        public int Head3 { get; set; } = 0;
    }

    public class ActiveNetwork
    {
        [JsonPropertyName("currentInterface")]
        public string CurrentInterface { get; set; } = "LAN";

        /// <summary>
        /// Created by default, so reading WirelessLAN on a new ActiveNetwork finds no null unless
        /// something later sets it to null.
        /// </summary>
        [JsonPropertyName("wirelessLAN")]
        public WirelessLAN WirelessLAN { get; set; } = new WirelessLAN();
    }

    public class BatteryStatus
    {
        /// <summary>
        /// Health, HealthState and ChargingState start as "Unknown". MapBluetoothToTelrivia
        /// overwrites only Health.
        /// </summary>
        [JsonPropertyName("health")]
        public string Health { get; set; } = "Unknown";

        [JsonPropertyName("healthState")]
        public string HealthState { get; set; } = "Unknown";

        [JsonPropertyName("chargingState")]
        public string ChargingState { get; set; } = "Unknown";

        [JsonPropertyName("batteryLevel")]
        public double BatteryLevel { get; set; } = 100;

        [JsonPropertyName("fullChgPwrOff")]
        public bool FullChgPwrOff { get; set; } = false;

        [JsonPropertyName("ecoCharge")]
        public bool EcoCharge { get; set; } = false;

        [JsonPropertyName("cycleCount")]
        public int CycleCount { get; set; } = 0;
    }

    public class Bluetooth
    {
        [JsonPropertyName("enable")]
        public bool Enable { get; set; } = true;

        [JsonPropertyName("firmwareVersion")]
        public string FirmwareVersion { get; set; } = "spp3_v2.00";

        [JsonPropertyName("address")]
        public string Address { get; set; } = "a06610941816";
    }
}
