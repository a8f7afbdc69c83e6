using System;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class TimeConditionEvaluatorTests
{
    [Fact]
    public void SameDayIntervalPastMidnightMatchesOnlyItsOwnWeekday()
    {
        // Monday 22:00 to 02:00.
        var intervals = new List<TimeInterval>
        {
            new()
            {
                // Only the times of day count; the dates in StartTime and EndTime are arbitrary.
                StartDay = (int)DayOfWeek.Monday,
                StartTime = new DateTimeOffset(2026, 1, 1, 22, 0, 0, TimeSpan.Zero),
                EndDay = (int)DayOfWeek.Monday,
                EndTime = new DateTimeOffset(2026, 1, 1, 2, 0, 0, TimeSpan.Zero)
            }
        };

        // 2026-12-14 is a Monday, 2026-12-16 a Wednesday.
        Assert.True(TimeConditionEvaluator.Evaluate(intervals, "Etc/UTC", new DateTimeOffset(2026, 12, 14, 23, 0, 0, TimeSpan.Zero)));
        // Wednesday 23:00 fits the hours but not the day, so the interval must not carry over to
        // other weekdays.
        Assert.False(TimeConditionEvaluator.Evaluate(intervals, "Etc/UTC", new DateTimeOffset(2026, 12, 16, 23, 0, 0, TimeSpan.Zero)));
    }
}
