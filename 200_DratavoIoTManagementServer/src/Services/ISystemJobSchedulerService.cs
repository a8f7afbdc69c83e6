namespace Dratavo.IoT.ManagementServer.Services
{
    public interface ISystemJobSchedulerService
    {
        /// <summary>
        /// Schedules all the system jobs such as: certificate expiry check system job, database size check system job
        /// </summary>
        void ScheduleSystemJobs();

        /// <summary>
        /// Dispose is declared directly rather than through IDisposable, so a using block cannot
        /// call it.
        /// </summary>
        void Dispose();
    }
}
