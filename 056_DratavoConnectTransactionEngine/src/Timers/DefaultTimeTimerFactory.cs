/*
 * Supplies the current UTC time and creates System.Threading timers for code that gets its clock
 * and timers through ITimeTimerFactory.
 */
using System;
using System.Threading;

namespace Dratavo.Connect.Common.Timers
{
    public class DefaultTimeTimerFactory : ITimeTimerFactory
    {
        public DateTimeOffset DateTimeOffsetUtc => DateTimeOffset.UtcNow;

        public DateTime DateTimeUtc => DateTime.UtcNow;

        public ITimer BuildTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            return new Timer(callback, state, dueTime, period);
        }
    }
}
