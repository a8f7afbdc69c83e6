/*
 * Random home set points with units fixed to Fahrenheit.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class HomeSetPoints
    {
        public HomeSetPoints(Random random)
        {
            // Each value is a whole number from 0 to 99 stored as a double, drawn independently,
            // so heat may exceed cool.
            HomeCoolSP = random.Next(0, 100);
            HomeHeatSP = random.Next(0, 100);
            Units = "Fahrenheit";
        }

        public double HomeHeatSP { get; set; }

        public double HomeCoolSP { get; set; }

        public string Units { get; set; }
    }
}
