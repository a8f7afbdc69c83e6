/*
 * Declares the callback a periodic scheduler invokes on each elapsed period.
 */
namespace Dratavo.Connect.LoggingService.Utilities.Scheduled
{
    public interface ISchedulerListener
    {
        void TimeElapsed();
    }
}
