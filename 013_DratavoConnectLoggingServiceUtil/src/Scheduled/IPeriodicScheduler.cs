/*
 * Declares a periodic scheduler contract: listeners register for ticks, and callers restart or
 * stop the timer that fires them.
 */
using System;

namespace Dratavo.Connect.LoggingService.Utilities.Scheduled
{
    public interface IPeriodicScheduler
    {
        TimeSpan Period { get; }
        void Register(ISchedulerListener periodicSchedulerListener);
        void Restart(TimeSpan delay, TimeSpan period);
        void Restart();
        void Stop();
    }
}
