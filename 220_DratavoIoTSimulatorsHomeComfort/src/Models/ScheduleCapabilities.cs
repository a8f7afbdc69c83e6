/*
 * Schedule capabilities that list every name declared in EnumAvailableScheduleTypes;
 * SchedulableFan defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class ScheduleCapabilities
    {
        public ScheduleCapabilities()
        {
            // Built from the enum, so adding an enum member adds it here automatically.
            AvailableScheduleTypes = Enum.GetNames(typeof(EnumAvailableScheduleTypes)).ToList();
        }

        public List<string> AvailableScheduleTypes { get; set; }

        public bool SchedulableFan { get; set; }
    }
}
