/*
 * Steps chart times by calendar months and rounds them down to midnight on the first of the month.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Charts
{
    public class DateTimeIntervalMonth : IDateTimeInterval
    {
        public DateTimeOffset AddTime(DateTimeOffset dto, double time)
        {
            // Floor drops the fraction, so 1.5 adds one month and -0.5 subtracts one.
            return dto.AddMonths((int) Math.Floor(time));
        }

        public DateTimeOffset TruncateTime(DateTimeOffset dto)
        {
            return new DateTimeOffset(dto.Year, dto.Month, 1, 0, 0, 0, dto.Offset);
        }
    }
}
