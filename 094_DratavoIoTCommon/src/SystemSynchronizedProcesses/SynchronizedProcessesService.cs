/*
 * Passes process start requests straight to the injected database service, returning its
 * ISynchronizedProcess, or null when the process did not start. Exceptions from that service reach
 * the caller unchanged.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Dratavo.IoT.Common.SystemSynchronizedProcesses
{
    public class SynchronizedProcessesService : ISynchronizedProcessesService
    {
        private ISynchronizedProcessesDatabaseService SyncProcessesRepo { get; }

        public SynchronizedProcessesService(ISynchronizedProcessesDatabaseService syncProcessesRepo)
        {
            SyncProcessesRepo = syncProcessesRepo;
        }

        public async Task<ISynchronizedProcess?> TryStartProcessAsync(string processId, bool openQueryConnection, bool wait = false)
        {
            return await SyncProcessesRepo.TryStartProcessAsync(processId, openQueryConnection, wait).ConfigureAwait(false);
        }
    }
}
