/*
 * Models one sensor snapshot taken at construction: the UTC time plus random temperature and
 * humidity within the DeviceConsts limits.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class CurrentSensorReadings
    {
        public CurrentSensorReadings(Random random)
        {
            Time = DateTimeOffset.UtcNow;
            // Next(20, 60) returns 20 to 59, and the added fraction puts temperature in [20, 60).
            // Humidity likewise falls in [50, 100).
            Temperature = (decimal)(random.Next((int)DeviceConsts.TempLowLimit, (int)DeviceConsts.TempHighLimit) + random.NextDouble());
            Humidity = (decimal)(random.Next((int)DeviceConsts.HumidityLowLimit, (int)DeviceConsts.HumidityHighLimit) + random.NextDouble());
        }

        public DateTimeOffset Time { get; set; }

        public decimal Temperature { get; set; }

        public decimal Humidity { get; set; }
    }
}
