/*
 * Wraps a list of Wi-Fi configurations read and written under the JSON property "wifiConfig".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Zebra.RFID.Model;

namespace Dratavo.Connect.Simulators.Mqtt.RFID.Model
{
    public class WifiProfiles
    {
        [JsonPropertyName("wifiConfig")]
        public List<WifiConfig> Profiles { get; set; }
    }
}
