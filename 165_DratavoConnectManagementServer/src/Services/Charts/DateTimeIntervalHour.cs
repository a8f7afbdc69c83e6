/*
 * Steps chart times in whole hours and rounds them down to the hour, in the value's own offset.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Charts
{
    public class DateTimeIntervalHour : IDateTimeInterval
    {
        /// <summary>
        /// Fractional counts are kept, so 1.5 adds 90 minutes.
        /// </summary>
        public DateTimeOffset AddTime(DateTimeOffset dto, double time)
        {
            return dto.AddHours(time);
        }

        public DateTimeOffset TruncateTime(DateTimeOffset dto)
        {
            // Drops minutes, seconds and smaller parts, so 10:45:30 +02:00 becomes 10:00:00
            // +02:00.
            return new DateTimeOffset(dto.Year, dto.Month, dto.Day, dto.Hour, 0, 0, dto.Offset);
        }
    }
}
