using System;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Tracks the job a worker is running. Callers lock Locker when they need StartTime and
    /// CurrentContainer to be read or changed together.
    /// </summary>
    public class WorkersPoolJobInfo
    {
        /// <summary>
        /// Thread synchronization locker.
        /// </summary>
        public object Locker { get; } = new object();

        /// <summary>
        /// Current job processing start time.
        /// </summary>
        public DateTimeOffset StartTime { get; set; }

        /// <summary>
        /// Action queue container from which processing workers will dequeue jobs.
        /// </summary>
        public ActionQueueContainer CurrentContainer { get; set; }
    }
}
