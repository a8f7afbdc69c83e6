/*
 * Decides whether a moment falls inside any of a list of weekly time windows, judged in a given
 * time zone. The public Evaluate converts the moment into that zone, looking the zone up by its
 * IANA id converted to a Windows id. It then tries each interval through the private Evaluate,
 * which shifts windows that wrap past the end of the week by seven days. CheckIfMatches finally
 * compares day numbers, with Sunday as 0 as in DayOfWeek, and times of day. An empty list always
 * matches, and an unknown time zone never does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions
{
    public static class TimeConditionEvaluator
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int WeekLengthInDays = 7;

        /// <summary>
        /// Days are DayOfWeek numbers, possibly raised by 7 by Evaluate. An endDayOfWeek of -1
        /// means the window lies entirely on the start day.
        /// </summary>
        private static bool CheckIfMatches(int startDayOfWeek, TimeSpan startTime, int endDayOfWeek, TimeSpan endTime, int nowDayOfWeek, TimeSpan nowTime)
        {
            // Time interval with no end day
            if (endDayOfWeek == -1)
            {
                if (startDayOfWeek != nowDayOfWeek)
                {
                    return false;
                }

                // A start later than the end wraps past midnight on that same day. For example,
                // 22:00 to 02:00 matches 23:00 and 01:00 but not 12:00.
                if (startTime > endTime)
                {
                    return nowTime <= endTime || startTime <= nowTime;
                }

                return startTime <= nowTime && nowTime <= endTime;
            }

            // Time interval with start and end the same day
            if (startDayOfWeek == endDayOfWeek)
            {
                if (startTime > endTime)
                {
                    return startDayOfWeek == nowDayOfWeek && (nowTime <= endTime || startTime <= nowTime);
                }

                return startDayOfWeek == nowDayOfWeek && startTime <= nowTime && nowTime <= endTime;
            }

            // Time interval with start and end different days, with start later than end
            if (startDayOfWeek > endDayOfWeek)
            {
                return false;
            }

            // For a window over several days, now must fall within the day range. On the start day
            // it matches only from startTime and on the end day only up to endTime; days in
            // between match at any time. For example, Monday 09:00 to Wednesday 17:00 gives true
            // for Tuesday at any hour and false for Wednesday 18:00.
            if (startDayOfWeek > nowDayOfWeek || nowDayOfWeek > endDayOfWeek)
            {
                return false;
            }

            if (startDayOfWeek == nowDayOfWeek)
            {
                return startTime <= nowTime;
            }

            if (endDayOfWeek == nowDayOfWeek)
            {
                return nowTime <= endTime;
            }

            return true;
        }

        private static bool Evaluate(TimeInterval timeInterval, DateTimeOffset dateTimeOffset = default)
        {
            // A default DateTimeOffset means "now"; the public overload always passes a converted
            // time.
            if (dateTimeOffset.Equals(default(DateTimeOffset)))
            {
                dateTimeOffset = DateTimeOffset.Now;
            }

            var startTime = timeInterval.StartTime.TimeOfDay;
            var startDay = timeInterval.StartDay;
            var endTime = timeInterval.EndTime.TimeOfDay;
            var endDay = timeInterval.EndDay;
            var now = dateTimeOffset.TimeOfDay;
            // Casting DayOfWeek gives Sunday 0 through Saturday 6, the same numbering the interval
            // days are compared against.
            var nowDay = (int)dateTimeOffset.DayOfWeek;

            // Time interval goes over the end of the week
            // Ex: start(friday), end(monday), now(sunday) => true
            // Convert the time interval to one where the end value is greater than the start value
            if (endDay != -1 && startDay > endDay)
            {
                // A worked case: start Friday (5), end Monday (1) gives endDay 8. Now Saturday (6)
                // lies in 5..8 and is checked as it is. Now Monday (1) does not, so it becomes 8
                // and only the end time is compared. Now Wednesday (3) becomes 10 and fails the
                // range.
                endDay += WeekLengthInDays;
                if (startDay <= nowDay && nowDay <= endDay)
                {
                    return CheckIfMatches(startDay, startTime, endDay, endTime, nowDay, now);
                }

                nowDay += WeekLengthInDays;
                // Ex: start(friday), end(monday+7), now(sunday+7) => true
                return CheckIfMatches(startDay, startTime, endDay, endTime, nowDay, now);
            }

            return CheckIfMatches(startDay, startTime, endDay, endTime, nowDay, now);
        }

        /// <summary>
        /// With recreateOffset false the instant is converted, so 12:00+00:00 becomes 14:00+02:00
        /// in a zone at +02:00. With true the wall-clock reading is kept and the zone's offset is
        /// attached, giving 12:00+02:00. Only the two time-zone exceptions are caught; any other
        /// exception propagates.
        /// </summary>
        public static bool TryConvertToLocalTime(DateTimeOffset dateTime, string timeZoneIdentifier, bool recreateOffset, out DateTimeOffset convertedDateTime)
        {
            convertedDateTime = default;

            try
            {
                //iana to windows THEN findzone because .net doesn't recognize iana when invoked in ubuntu
                var destinationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneConverter.TZConvert.IanaToWindows(timeZoneIdentifier));
                // dateTime.DateTime has an unspecified Kind, so GetUtcOffset reads it as local
                // time in the destination zone.
                var dateOffset = destinationTimeZone.GetUtcOffset(dateTime.DateTime);
                convertedDateTime = recreateOffset ? new DateTimeOffset(dateTime.DateTime, dateOffset) : TimeZoneInfo.ConvertTime(dateTime, destinationTimeZone);
            }
            catch (InvalidTimeZoneException ex)
            {
                Log.Error(ex, "Time zone identifier specified was correct but can't be converted properly: {TimeZoneIdentifier}", timeZoneIdentifier);
                return false;
            }
            catch (TimeZoneNotFoundException ex)
            {
                Log.Error(ex, "Time zone identifier specified was not found: {TimeZoneIdentifier}", timeZoneIdentifier);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same IANA-to-Windows lookup as TryConvertToLocalTime, but reports failure by
        /// returning null instead of false.
        /// </summary>
        public static TimeZoneInfo GetDestinationTimeZone(string timeZoneIdentifier)
        {
            try
            {
                //iana to windows THEN findzone because .net doesn't recognize iana when invoked in ubuntu
                var destinationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneConverter.TZConvert.IanaToWindows(timeZoneIdentifier));
                return destinationTimeZone;
            }
            catch (InvalidTimeZoneException ex)
            {
                Log.Error(ex, "Time zone identifier specified was correct but can't be converted properly: {TimeZoneIdentifier}", timeZoneIdentifier);
            }
            catch (TimeZoneNotFoundException ex)
            {
                Log.Error(ex, "Time zone identifier specified was not found: {TimeZoneIdentifier}", timeZoneIdentifier);
            }

            return null;
        }

        /// <summary>
        /// An empty list means no time restriction and returns true. A zone that cannot be resolved
        /// returns false. Otherwise the result is true as soon as any interval matches the
        /// converted time.
        /// </summary>
        public static bool Evaluate(List<TimeInterval> timeIntervals, string timeZoneIdentifier, DateTimeOffset timeToEvaluate)
        {
            //we don't error check if time intervals list is empty as the json ensures we have a proper timeinterval list
            if (timeIntervals.Count == 0)
            {
                return true;
            }

            if (!TryConvertToLocalTime(timeToEvaluate, timeZoneIdentifier, false, out var convertedTimeToEvaluate))
            {
                return false;
            }

            foreach (var timeInterval in timeIntervals)
            {
                if (Evaluate(timeInterval, convertedTimeToEvaluate))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
