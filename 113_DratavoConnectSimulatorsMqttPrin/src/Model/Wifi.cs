/*
 * Holds wireless settings for JSON, with a guest SSID, WPA2 PSK authentication and infrastructure
 * mode by default; UpdateState replaces the whole object without checking any field.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Wifi {
    [JsonPropertyName( "SSID" )]
    public string SSID {
        get;
        set;
    } = "OfficeGuest";

    [JsonPropertyName( "NetworkAuthenType" )]
    public string NetworkAuthenType {
        get;
        set;
    } = "WPA2 PSK";

    [JsonPropertyName( "PassPhrase" )]
    public string PassPhrase {
        get;
        set;
    } = "secret";

    [JsonPropertyName( "Type" )]
    public string Type {
        get;
        set;
    } = "802.11G";

    [JsonPropertyName( "WifiMode" )]
    public string WifiMode {
        get;
        set;
    } = "Infrastructure";
}
