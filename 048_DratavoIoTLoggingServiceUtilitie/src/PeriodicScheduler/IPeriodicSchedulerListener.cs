/*
 * Callback that a periodic scheduler invokes each time its period elapses.
 */
namespace Dratavo.IoT.LoggingService.Utilities.PeriodicScheduler
{
    public interface IPeriodicSchedulerListener
    {
        void TimeElapsed();
    }
}
