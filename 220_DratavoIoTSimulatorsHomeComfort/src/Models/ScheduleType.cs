/*
 * Schedule type that defaults to "TimedNorthAmerica" with sub type "NA".
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class ScheduleType
    {
        public ScheduleType()
        {
            ScheduledType = "TimedNorthAmerica";
            ScheduleSubType = "NA";
        }

        public string ScheduledType { get; set; }

        public string ScheduleSubType { get; set; }
    }
}
