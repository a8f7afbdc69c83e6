/*
 * Temperature limits from a shared Random: High 50 to 59, Low 10 to 19.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class TempSetting
    {
        public TempSetting(Random random)
        {
            High = new Limits(60, 10, random);
            Low = new Limits(20, 10, random);
        }

        public Limits High { get; set; }

        public Limits Low { get; set; }
    }
}
