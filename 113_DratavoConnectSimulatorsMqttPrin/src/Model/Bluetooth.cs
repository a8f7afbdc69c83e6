/*
 * Holds Bluetooth settings for a simulated printer; Name and Passkey stay null until set, while
 * the device starts discoverable.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class Bluetooth {
    [JsonPropertyName( "Name" )]
    public string Name {
        get;
        set;
    }

    [JsonPropertyName( "Passkey" )]
    public string Passkey {
        get;
        set;
    }

    [JsonPropertyName( "Discoverable" )]
    public bool Discoverable {
        get;
        set;
    } = true;
}
