/*
 * Models away and smart heat and cool set points, filled with random values from a caller-supplied
 * Random.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class AwaySetPoints
    {
        public AwaySetPoints(Random random)
        {
            // Next(0, 100) yields whole numbers 0 to 99, stored as doubles. UseAutoSmart is never
            // set here, so it stays false.
            AwayHeatSP = random.Next(0, 100);
            AwayCoolSP = random.Next(0, 100);
            SmartCoolSP = random.Next(0, 100);
            SmartHeatSP = random.Next(0, 100);
            Units = "Fahrenheit";
        }

        public double AwayHeatSP { get; set; }

        public double AwayCoolSP { get; set; }

        public double SmartCoolSP { get; set; }

        public double SmartHeatSP { get; set; }

        public bool UseAutoSmart { get; set; }

        public string Units { get; set; }
    }
}
