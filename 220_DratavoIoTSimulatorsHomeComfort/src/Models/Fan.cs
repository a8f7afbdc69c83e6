/*
 * Models a fan whose allowed modes are the EnumFanMode member names, in the order Enum.GetNames
 * returns them, with fresh default fan settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Fan
    {
        public Fan()
        {
            AllowedModes = Enum.GetNames(typeof(EnumFanMode)).ToList<string>();
            ChangeableValues = new FanSettings();
        }

        public List<string> AllowedModes { get; set; }

        public FanSettings ChangeableValues { get; set; }

        /// <summary>
        /// This is never set here, so it starts false.
        /// </summary>
        public bool FanRunning { get; set; }
    }
}
