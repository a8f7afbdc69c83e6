/*
 * A weekly window given by day numbers and times of day; an EndDay of -1 means the start day only.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions
{
    public class TimeInterval
    {
        public DateTimeOffset StartTime;
        public int StartDay;
        public DateTimeOffset EndTime;
        public int EndDay;
    }
}
