/*
 * Gives every nested object a default through its property initializer, so a new state serializes
 * as a complete configuration tree with fixed default values, while the JSON names come from the
 * attributes rather than the C# property names. Concrete subclasses supply the instance through
 * the device's GenerateState, which can replace parts of the tree: ZebraRFIDV2 swaps in its own
 * ReaderVersion. EthConfig and EpConfig hold raw JSON, so their contents are not checked against
 * any shape.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Zebra.RFID.Model
{
    /// <summary>
    /// Configuration and status of a simulated Zebra RFID reader, as get_config returns it and
    /// set_config changes it.
    /// </summary>
    public abstract class State
    {
        /// <summary>
        /// Defaults to model "FXR90" at "V1.1". ZebraRFIDV2 assigns a new ReaderVersion whose
        /// DetailedVersions says "V2.0"; its Model initializer still gives "FXR90".
        /// </summary>
        [JsonPropertyName("readerVersion")]
        public ReaderVersion ReaderVersion { get; set; } = new();

        /// <summary>
        /// The only status reported here is the battery's.
        /// </summary>
        [JsonPropertyName("deviceStatus")]
        public DeviceStatus DeviceStatus { get; set; } = new();

        /// <summary>The active Wi-Fi profile.</summary>
        [JsonPropertyName("wifiConfig")]
        public WifiConfig WifiConfig { get; set; } = new();

        /// <summary>
        /// Kept as an untyped JsonNode, so whatever interface details are assigned are carried
        /// through as they are; the default empty JsonObject serializes as {}.
        /// </summary>
        [JsonPropertyName("ethConfig")]
        public EthConfig EthConfig { get; set; } = new();

        /// <summary>
        /// Same raw-JSON handling as EthConfig, under the key "configuration".
        /// </summary>
        [JsonPropertyName("epConfig")]
        public EpConfig EpConfig { get; set; } = new();

        /// <summary>Saved Wi-Fi profiles keyed by ESSID.</summary>
        [JsonPropertyName("wifiProfiles")]
        public Dictionary<string, WifiConfig> wifiProfiles { get; set; } = new();
    }

    public class ReaderVersion
    {
        [JsonPropertyName("model")]
        public string Model { get; set; } = "FXR90";

        [JsonPropertyName("detailedVersions")]
        public DetailedVersions DetailedVersions { get; set; } = new();
    }

    public class DetailedVersions
    {
        /// <summary>"V" followed by the API version number, e.g. "V1.1".</summary>
        [JsonPropertyName("iotcVersion")]
        public string IotcVersion { get; set; } = "V1.1";
    }

    public class DeviceStatus
    {
        [JsonPropertyName("batteryStatus")]
        public BatteryStatus BatteryStatus { get; set; } = new();
    }

    public class BatteryStatus
    {
        /// <summary>
        /// A new reader reports itself fully charged and, through ChargeStatus, charging.
        /// </summary>
        [JsonPropertyName("chargePercentage")]
        public int ChargePercentage { get; set; } = 100;

        /// <summary>1 while charging, 0 otherwise.</summary>
        [JsonPropertyName("chargeStatus")]
        public int ChargeStatus { get; set; } = 1;
    }

    public class WifiConfig
    {
        [JsonPropertyName("interfaceDetails")]
        public WifiInterfaceDetails WifiInterfacedetails { get; set; } = new();
    }

    public class WifiInterfaceDetails
    {
        [JsonPropertyName("accessPoint")]
        public AccessPoint AccessPoint { get; set; } = new();

        [JsonPropertyName("securityDetails")]
        public SecurityDetails SecurityDetails { get; set; } = new();

        [JsonPropertyName("ipv4Configuration")]
        public Ipv4Configuration Ipv4Configuration { get; set; } = new();
    }

    public class AccessPoint
    {
        /// <summary>
        /// Has no initializer, so it stays null until assigned, unlike the flags below.
        /// </summary>
        [JsonPropertyName("essid")]
        public string Essid { get; set; }

        [JsonPropertyName("autoConn")]
        public bool AutoConn { get; set; } = true;

        [JsonPropertyName("enableSecurity")]
        public bool EnableSecurity { get; set; } = true;

        /// <summary>
        /// The default profile has auto-connect and security on, with WPA3 Enterprise as its type.
        /// </summary>
        [JsonPropertyName("securityType")]
        public string SecurityType { get; set; } = "WPA3_Enterprise";

        [JsonPropertyName("isPreferred")]
        public bool IsPreferred { get; set; }
    }

    public class SecurityDetails
    {
        [JsonPropertyName("wpa3Enterprise")]
        public WPA3Enterprise WPA3Enterprise { get; set; } = new();

        /// <summary>
        /// The C# name differs from its JSON key; serialization always uses "eap8021x".
        /// </summary>
        [JsonPropertyName("eap8021x")]
        public XEP8021 XEP8021 { get; set; } = new();
    }

    public class Ipv4Configuration
    {
        /// <summary>
        /// No default, so a new state has no IPv4 address until one is assigned.
        /// </summary>
        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }
    }

    public class EthConfig
    {
        [JsonPropertyName("interfaceDetails")]
        public JsonNode InterfaceDetails { get; set; } = new JsonObject();
    }

    public class EpConfig
    {
        [JsonPropertyName("configuration")]
        public JsonNode Configuration { get; set; } = new JsonObject();
    }
}
