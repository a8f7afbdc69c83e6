/*
 * Builds timers from a callback, a state object, an integer due time and an integer period, and
 * exposes the current UTC time in both date types.
 */
using System;
using System.Threading;

namespace Dratavo.IoT.Common.Timers;
public interface ITimeTimerFactory
{
    ITimer BuildTimer(TimerCallback callback, object state, int dueTime, int period);
    DateTimeOffset DateTimeOffsetUtc { get; }
    DateTime DateTimeUtc { get; }
}
