/*
 * Groups the network, lan and bluetooth settings; each stays null until set, as BluetoothDevice's
 * populating constructor does.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Interface
    {
        [JsonPropertyName("network")] public Network Network { get; set; }

        [JsonPropertyName("lan")] public Lan Lan { get; set; }

        [JsonPropertyName("bluetooth")] public Bluetooth Bluetooth { get; set; }
    }
}
