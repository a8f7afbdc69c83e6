using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// Represents synchronized process entity
    /// </summary>
    public class SynchronizedProcess
    {
        /// <summary>
        /// ProcessId is the key, so there is at most one row, and so one lock, per process; it is
        /// capped at 120 characters in the context.
        /// </summary>
        [Key]
        public string ProcessId { get; set; }
        /// <summary>
        /// Marks the process as currently running.
        /// </summary>
        public bool InProgress { get; set; }
        public DateTimeOffset? LastStartTime { get; set; }
        public DateTimeOffset? LastFinishTime { get; set; }
    }
}
