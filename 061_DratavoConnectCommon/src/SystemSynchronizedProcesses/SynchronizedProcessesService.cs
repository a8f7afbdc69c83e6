/*
 * Starts synchronized processes by passing each request unchanged to the database service given at
 * construction, so the result and the wait behaviour come from that service.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.SystemSynchronizedProcesses
{
    public class SynchronizedProcessesService : ISynchronizedProcessesService
    {
        private ISynchronizedProcessesDatabaseService SyncProcessesRepo { get; }

        public SynchronizedProcessesService(ISynchronizedProcessesDatabaseService syncProcessesRepo)
        {
            this.SyncProcessesRepo = syncProcessesRepo;
        }

        public async Task<ISynchronizedProcess> TryStartProcessAsync(string processId,
            bool openQueryConnection,
            bool wait = false)
        {
            // ConfigureAwait(false) lets the continuation resume on any thread instead of the
            // caller's context.
            return await SyncProcessesRepo.TryStartProcessAsync(processId, openQueryConnection, wait).ConfigureAwait(false);
        }
    }
}
