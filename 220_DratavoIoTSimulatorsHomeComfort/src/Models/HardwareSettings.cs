/*
 * Models display brightness and volume levels and their maximums, each drawn at random from 0 to
 * 99.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class HardwareSettings
    {
        public HardwareSettings(Random random)
        {
            Brightness = random.Next(0, 100);
            Volume = random.Next(0, 100);
            // Each maximum is drawn independently of its current level, with no ordering enforced
            // between the two.
            MaxBrightness = random.Next(0, 100);
            MaxVolume = random.Next(0, 100);
        }

        public int Brightness { get; set; }

        public int Volume { get; set; }

        public int MaxBrightness { get; set; }

        public int MaxVolume { get; set; }
    }
}
