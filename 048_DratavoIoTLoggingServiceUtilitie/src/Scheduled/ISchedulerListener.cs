/*
 * Callback a periodic scheduler invokes whenever its period elapses.
 */
namespace Dratavo.IoT.LoggingService.Utilities.Scheduled
{
    public interface ISchedulerListener
    {
        void TimeElapsed();
    }
}
