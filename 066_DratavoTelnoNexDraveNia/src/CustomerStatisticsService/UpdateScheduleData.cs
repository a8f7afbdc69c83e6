/*
 * One entry pairs a schedule period, given in minutes, with a device family ID and the number of
 * devices counted for that pair.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class UpdateScheduleData
    {
        [DataMember]
        public int SchedulePeriodInMinutes { get; set; }

        [DataMember]
        public int DeviceFamilyId { get; set; }

        [DataMember]
        public int DeviceCount { get; set; }
    }
}
