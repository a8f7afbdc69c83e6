/*
 * Humidity limits drawn from one shared Random: High falls between 80 and 99, Low between 30 and
 * 49.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class HumiditySetting
    {
        public HumiditySetting(Random random)
        {
            High = new Limits(100, 20, random);
            Low = new Limits(50, 20, random);
        }

        public Limits High { get; set; }

        public Limits Low { get; set; }
    }
}
