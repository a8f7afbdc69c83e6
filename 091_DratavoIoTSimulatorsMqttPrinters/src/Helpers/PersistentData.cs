/*
 * Holds the device states, keyed by client id, that are saved and loaded as one unit.
 */
using System.Collections.Concurrent;

namespace Dratavo.IoT.Simulators.Mqtt.Printers.Helpers
{
    public class PersistentData
    {
        public ConcurrentDictionary<string, MqttDevice> Devices { get; set; }
    }
}
