/*
 * Models one alarm, stamped at construction with the current UTC time and a fixed water leak type.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Alarm
    {
        public Alarm()
        {
            Type = "Water leak alarm";
            Created = DateTimeOffset.UtcNow;
        }

        public string Type { get; set; }

        public DateTimeOffset Created { get; set; }
    }
}
