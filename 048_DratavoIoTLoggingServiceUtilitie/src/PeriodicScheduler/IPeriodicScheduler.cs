/*
 * Contract for calling registered listeners repeatedly after an initial delay, with restart and
 * stop.
 */
using System;

namespace Dratavo.IoT.LoggingService.Utilities.PeriodicScheduler
{
    public interface IPeriodicScheduler
    {
        void Register(IPeriodicSchedulerListener periodicSchedulerListener);

        void Restart(TimeSpan delay, TimeSpan period);

        void Start(TimeSpan delay, TimeSpan period);

        void Stop();
    }
}
