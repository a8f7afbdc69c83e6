using System;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <summary>
    /// Runs queued certificate deletions one after another on the thread pool, after the caller's
    /// response has gone out.
    /// </summary>
    public class TaskScheduler
    {
        private readonly object _sync = new object();
        private Task _last = Task.CompletedTask;

        /// <summary>
        /// Queues the deletion behind any earlier one; a failed deletion does not stop later ones.
        /// </summary>
        public Task ScheduleDeletionTask(Action deletion)
        {
            if (deletion == null) throw new ArgumentNullException(nameof(deletion));

            lock (_sync)
            {
                _last = _last.ContinueWith(_ => deletion(), System.Threading.Tasks.TaskScheduler.Default);
                return _last;
            }
        }
    }
}
