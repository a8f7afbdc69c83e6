/*
 * Holds the device states keyed by client id, which the manager saves and loads.
 */
using System.Collections.Concurrent;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers
{
    public class PersistentData
    {
        public ConcurrentDictionary<string, MqttDevice> Devices { get; set; }
    }
}
