/*
 * Holds a simulated printer's network settings for JSON. PrinterState.UpdateState checks only
 * IP_Address, which must pass both a well-formed URI test and
 * NetworkAddressHelper.IsValidIpAddress, before it swaps in a whole Network object; Fqdn, Port and
 * the other fields go in unchecked.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Network {
    [JsonPropertyName( "EnableStaticDNS" )]
    public bool EnableStaticDNS {
        get;
        set;
    }

    [JsonPropertyName( "IP_Address" )]
    public string IP_Address {
        get;
        set;
    }

    [JsonPropertyName( "Fqdn" )]
    public string Fqdn {
        get;
        set;
    }

    [JsonPropertyName( "Port" )]
    public int Port {
        get;
        set;
    }

    [JsonPropertyName( "EnableWifi" )]
    public bool EnableWifi {
        get;
        set;
    } = true;

    [JsonPropertyName( "EnableBluetooth" )]
    public bool EnableBluetooth {
        get;
        set;
    } = true;

    /// <summary>
    /// Serialized under DNS_Server, apart from DnsServer; the two hold independent values.
    /// </summary>
    [JsonPropertyName( "DNS_Server" )]
    public string DNS_Server {
        get;
        set;
    } = @"0.0.0.0";

    [JsonPropertyName( "SubnetMask" )]
    public string SubnetMask {
        get;
        set;
    } = @"255.255.255.254";

    [JsonPropertyName( "Gateway" )]
    public string Gateway {
        get;
        set;
    } = @"10.0.0.1";

    [JsonPropertyName( "InactiveDisconnect" )]
    public int InactiveDisconnect {
        get;
        set;
    } = 300;

    [JsonPropertyName( "ActiveInterface" )]
    public string ActiveInterface {
        get;
        set;
    } = "Wireless LAN";

    [JsonPropertyName( "NetworkMode" )]
    public string NetworkMode {
        get;
        set;
    } = "DHCP";

    [JsonPropertyName( "DnsServer" )]
    public string DnsServer {
        get;
        set;
    } = @"255.255.255.1";
}
