/*
 * Holds MQTT connection and device behaviour settings for JSON. MqttServerAddr and MqttServerPort
 * have no defaults, so a new instance has a null address and port 0. UpdateState accepts a
 * SystemSettings only when the address passes both address checks and the port lies between 0 and
 * 65535.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class SystemSettings {
    [JsonPropertyName( "MqttServerAddr" )]
    public string MqttServerAddr {

        get;
        set;
    }

    [JsonPropertyName( "MqttServerPort" )]
    public int MqttServerPort {
        get;
        set;
    }

    [JsonPropertyName( "CharacterEncoding" )]
    public string CharacterEncoding {
        get;
        set;
    } = "UTF-8";

    [JsonPropertyName( "BuzzerEnable" )]
    public bool BuzzerEnable {
        get;
        set;
    } = true;

    [JsonPropertyName( "PowerButtonEnable" )]
    public bool PowerButtonEnable {
        get;
        set;
    } = true;

    [JsonPropertyName( "FeedButtonEnable" )]
    public bool FeedButtonEnable {
        get;
        set;
    } = true;

    [JsonPropertyName( "InactivePowerDownTime" )]
    public int InactivePowerDownTime {
        get;
        set;
    } = 60;

    [JsonPropertyName( "InactiveSleepTime" )]
    public int InactiveSleepTime {
        get;
        set;
    } = 10;
}
