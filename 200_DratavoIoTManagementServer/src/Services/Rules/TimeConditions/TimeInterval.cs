/*
 * Holds one time interval as start and end times, each paired with a day number.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Services.Rules.TimeConditions;

public class TimeInterval
{
    public DateTimeOffset StartTime;
    public int StartDay;
    public DateTimeOffset EndTime;
    public int EndDay;
}
