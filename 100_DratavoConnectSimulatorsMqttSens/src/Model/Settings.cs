/*
 * Carries the sensor's adjustable setting, currently only the heartbeat value.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors.Model;

public class Settings
{
    /// <summary>
    /// The deserializer fills heartbeat from the "Heartbeat" JSON value through this constructor.
    /// </summary>
    [JsonConstructor]
    public Settings(int heartbeat)
    {
        Heartbeat = heartbeat;
    }

    [JsonPropertyName("Heartbeat")]
    public int Heartbeat { get; set; }
}
