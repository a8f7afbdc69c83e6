using System;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// Class contains all the neccessary objects for the TimeInterval.
    /// Start and end time are activation times for a rule. You can add multiple time
    /// intervals to a rule if needed.
    /// </summary>
    public class TimeInterval
    {
        public DateTimeOffset StartTime;
        /// <summary>
        /// The day fields are plain ints and are not range-checked here.
        /// </summary>
        public int StartDay;
        public DateTimeOffset EndTime;
        public int EndDay;
    }
}
