/*
 * Pairs a device id with a device type; the MQTT handler serializes it as the Resource of its
 * retained connected-state message.
 */
namespace Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers
{
    public class DeviceInfo
    {
        public DeviceInfo(string deviceId, string deviceType)
        {
            Id = deviceId;
            Type = deviceType;
        }

        public string Id { get; protected set; }
        public string Type { get; protected set; }
    }
}
