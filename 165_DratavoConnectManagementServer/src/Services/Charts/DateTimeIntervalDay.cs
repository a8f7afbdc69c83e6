/*
 * Day-sized chart interval: AddTime moves by a possibly fractional number of days, and
 * TruncateTime drops the time of day but keeps the offset.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Charts
{
    public class DateTimeIntervalDay : IDateTimeInterval
    {
        public DateTimeOffset AddTime(DateTimeOffset dto, double time)
        {
            return dto.AddDays(time);
        }

        public DateTimeOffset TruncateTime(DateTimeOffset dto)
        {
            return new DateTimeOffset(dto.Year, dto.Month, dto.Day, 0, 0, 0, dto.Offset);
        }
    }
}
