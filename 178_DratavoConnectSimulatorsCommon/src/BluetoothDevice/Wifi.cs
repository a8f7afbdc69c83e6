using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.GenericSim;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

/// <summary>
/// Wi-Fi and network settings. The default values are only set when the object is built, and the
/// comments describe the device's rules, which this class does not enforce.
/// </summary>
public class Wifi
{
    /// <summary>
    /// SSID Name.
    /// </summary>
    [JsonPropertyName("ssid")]
    public string Ssid { get; set; } = "DRATAVO";
    
    /// <summary>
    /// Mode must correspond to an available network or the device's connected network.
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; } = "ADHOC";
    
    /// <summary>
    /// Must be set between 1-14 OR set to 0 to enable 802.11ad channel scanning.
    /// </summary>
    [JsonPropertyName("channel")]
    public int Channel { get; set; } = 1;

    /// <summary>
    /// Must correspond to an available network or the device's connected network.
    /// </summary>
    [JsonPropertyName("security")]
    public string Security { get; set; } = "WPA";
    
    /// <summary>
    /// Can only be used if wpaeap OR wep are in security list.
    /// </summary>
    [JsonPropertyName("wepKeyIndex")]
    public int WepKeyIndex { get; set; }

    /// <summary>
    /// Can only be set if eap is in security list.
    /// </summary>
    [JsonPropertyName("wpaAuthnetication")]
    public string WpaAuthnetication { get; set; } = "TLS";

    /// <summary>
    /// Can only be set if wep is in security list.
    /// </summary>
    [JsonPropertyName("wepAuthentication")]
    public string WepAuthentication { get; set; } = "TLS";

    /// <summary>
    /// Can only be set if eap is in security list.
    /// </summary>
    [JsonPropertyName("eapMode")]
    public string EapMode { get; set; }

    /// <summary>
    /// Can only be set if eappeap, eapttls, or eapfast are in security list.
    /// </summary>
    [JsonPropertyName("eapInnerMethod")]
    public string EapInnerMethod { get; set; } = "TLS";

    /// <summary>
    /// Can only be set if eapttls is in security list.
    /// </summary>
    [JsonPropertyName("eapTTLSInnerMethod")]
    public string EapTtlsInnerMethod { get; set; } = "TLS";

    /// <summary>
    /// Can only be set if eap is in security list.
    /// </summary>
    [JsonPropertyName("eapUsername")]
    public string EapUsername { get; set; } = "Dratavo";

    /// <summary>
    /// IPv4 address mode.
    /// </summary>
    [JsonPropertyName("lan4Mode")]
    public NetworkingNetworkMode? Lan4Mode { get; set; } = NetworkingNetworkMode.Auto;
    
    /// <summary>
    /// Value of IP address where Mode = static.
    /// </summary>
    [JsonPropertyName("lan4IpAddress")]
    public string Lan4IpAddress { get; set; } = "127.0.0.1";
    
    /// <summary>
    /// Value of net mask where Mode = static.
    /// </summary>
    [JsonPropertyName("lan4Netmask")]
    public string Lan4Netmask { get; set; } = "255.255.254.0";
    
    /// <summary>
    /// Value of default gateway where Mode = static.
    /// </summary>
    [JsonPropertyName("lan4Gateway")]
    public string Lan4Gateway { get; set; } = "10.0.0.1";
    
    /// <summary>
    /// Value of subnet where Mode = static.
    /// </summary>
    [JsonPropertyName("lan4Dns")]
    public string Lan4Dns { get; set; } = "8.8.8.8";

    /// <summary>
    /// Optional in DHCP configuration. Will be ignored, Device will always use DHCP value if provided.
    /// </summary>
    [JsonPropertyName("dhcpFqdn")]
    public bool DhcpFqdn { get; set; } = true;

    /// <summary>
    /// Enable/disable proxy.
    /// </summary>
    [JsonPropertyName("proxyEnabled")]
    public bool ProxyEnabled { get; set; }

    /// <summary>
    /// IP addresses should be seperated by comma each.
    /// </summary>
    [JsonPropertyName("proxyServer")]
    public string ProxyServer { get; set; } = "127.0.0.1";

    /// <summary>
    /// Bypass proxy for specified address.
    /// </summary>
    [JsonPropertyName("proxyExclude")]
    public string ProxyExclude { get; set; } = "DRATAVO";

    /// <summary>
    /// IPv6 address mode.
    /// </summary>
    [JsonPropertyName("lan6Mode")]
    public NetworkingNetworkMode? Lan6Mode { get; set; } = NetworkingNetworkMode.Auto;

    /// <summary>
    /// IPv6 address.
    /// </summary>
    [JsonPropertyName("lan6IpAddress")]
    public string Lan6IpAddress { get; set; } = "::";

    /// <summary>
    /// IPv6 prefix.
    /// </summary>
    [JsonPropertyName("lan6Prefix")]
    public string Lan6Prefix { get; set; } = "";

    /// <summary>
    /// IPv6 gateway.
    /// </summary>
    [JsonPropertyName("lan6Gateway")]
    public string Lan6Gateway { get; set; } = "";

    /// <summary>
    /// IPv6 DNS.
    /// </summary>
    [JsonPropertyName("lan6Dns")]
    public string Lan6Dns { get; set; } = "";
}
