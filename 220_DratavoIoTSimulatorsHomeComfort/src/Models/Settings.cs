/*
 * Groups a device's settings objects, building each one on construction.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Settings
    {
        /// <summary>
        /// The one Random is passed to the home, away and hardware settings in that order, so it
        /// shapes the values each of them draws. Fan, temperature mode and special mode start from
        /// their own defaults.
        /// </summary>
        public Settings(Random random)
        {
            HomeSetPoints = new HomeSetPoints(random);
            AwaySetPoints = new AwaySetPoints(random);
            HardwareSettings = new HardwareSettings(random);
            Fan = new Fan();
            TemperatureMode = new TemperatureMode();
            SpecialMode = new SpecialMode();
        }

        public HomeSetPoints HomeSetPoints { get; set; }

        public AwaySetPoints AwaySetPoints { get; set; }

        public HardwareSettings HardwareSettings { get; set; }

        public Fan Fan { get; set; }

        public TemperatureMode TemperatureMode { get; set; }

        public SpecialMode SpecialMode { get; set; }
    }
}
