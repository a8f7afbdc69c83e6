using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Contracts.Calendar
{
    /// <summary>
    /// The calendar service's time zones and the configured one.
    /// </summary>
    public interface ITimeZoneService
    {
        Task<IEnumerable<TimeZoneModel>> GetTimeZonesAsync();

        Task<TimeZoneConfig> GetTimeZoneConfigAsync();

        Task<TimeZoneConfig> UpdateTimeZoneConfigAsync(TimeZoneConfig timeZoneConfig);
    }

    /// <summary>
    /// A time zone the calendar service knows.
    /// </summary>
    [DataContract]
    public class TimeZoneModel
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The time zone the help desk works in.
    /// </summary>
    [DataContract]
    public class TimeZoneConfig
    {
        [DataMember(Name = "timeZoneId")]
        public string TimeZoneId { get; set; }
    }
}
