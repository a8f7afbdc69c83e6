/*
 * Groups a sensor's info, last readings, settings and location into one JSON-serializable state
 * object. It lets callers change settings through a validating method rather than by replacing the
 * Settings object.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors.Model;

public class SensorState
{
    [JsonPropertyName("Info")]
    public Info Info { get; set; }

    [JsonPropertyName("LastReadings")]
    public LastReadings LastReadings { get; set; }

    [JsonPropertyName("Settings")]
    public Settings Settings { get; set; }

    [JsonPropertyName("Location")]
    public Location Location { get; set; }

    /// <summary>
    /// Only Heartbeat is copied into the existing Settings object, so Settings must already be set
    /// and newSettings must be non-null. On success resultMessage stays empty.
    /// </summary>
    public bool TryUpdateSettings(Settings newSettings, out string resultMessage)
    {
        resultMessage = string.Empty;

        // Both bounds are exclusive, so 1 to 1439 pass. For example, 0 and 1440 fail and 60
        // passes.
        bool isValidHeartbeat = newSettings.Heartbeat > 0 && newSettings.Heartbeat < 1440;

        if (!isValidHeartbeat)
        {
            resultMessage = $"Invalid argument: Heartbeat frequency {newSettings.Heartbeat} is invalid";
            return false;
        }

        Settings.Heartbeat = newSettings.Heartbeat;
        return true;
    }
}
