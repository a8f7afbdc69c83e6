/*
 * Describes an alert raised for a simulated device. The timestamp is taken from local time when
 * the alert is built, and the alert is sent as the Resource of a SimAlert message.
 */
using System;

namespace Dratavo.IoT.Simulators.Mqtt.Printers.Model
{
    public class Alert
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public int Priority { get; set; }
        public DateTime Timestamp { get; set; }

        public Alert(string id, string msg, string type, int priority)
        {
            Id = id;
            Description = msg;
            Type = type;
            Priority = priority;
            Timestamp = DateTime.Now;
        }
    }
}
