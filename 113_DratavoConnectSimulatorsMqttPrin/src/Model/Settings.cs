/*
 * Groups the printer's configurable sections for JSON. Any section may be null; in
 * PrinterState.UpdateState a null section leaves that section unchanged, while a present one
 * replaces the old one whole.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Settings {
    [JsonPropertyName( "Bluetooth" )]
    public Bluetooth Bluetooth {
        get;
        set;
    }

    [JsonPropertyName( "Network" )]
    public Network Network {
        get;
        set;
    }

    [JsonPropertyName( "MediaHandling" )]
    public MediaHandling MediaHandling {
        get;
        set;
    }

    [JsonPropertyName( "PrintControl" )]
    public PrintControl PrintControl {
        get;
        set;
    }

    [JsonPropertyName( "SystemSettings" )]
    public SystemSettings SystemSettings {
        get;
        set;
    }

    [JsonPropertyName( "Wifi" )]
    public Wifi Wifi {
        get;
        set;
    }
}
