/*
 * Declares a ticker that raises async OnTick handlers, with a default period, a start delay and an
 * early-tick request.
 */
namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    public interface ILogicTicker
    {
        event Func<Task<int?>> OnTick;
        void SetDefaultTickPeriod(int defaultTickPeriodMs);
        void Start(int delayMs);
        void ScheduleNextTickAsap();
        void Stop();
    }
}
