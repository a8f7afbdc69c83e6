/*
 * Contract for a restartable, stoppable timer that notifies registered listeners once per period.
 */
using System;

namespace Dratavo.IoT.LoggingService.Utilities.Scheduled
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
