/*
 * Wraps a list of Wi-Fi configurations for JSON, serialized under the name "wifiConfig".
 */
using Dratavo.IoT.Simulators.Zebra.RFID.Model;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.MQTT.RFID.Model
{
    public class WifiProfiles
    {
        [JsonPropertyName("wifiConfig")]
        public List<WifiConfig> Profiles { get; set; }
    }
}
