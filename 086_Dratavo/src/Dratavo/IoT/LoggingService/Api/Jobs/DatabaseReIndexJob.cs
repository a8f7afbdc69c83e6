/*
 * Runs the logs database re-index as a Quartz job, with at most one run at a time. A static flag
 * guarded by a lock stops overlapping runs within this process. A named synchronized process,
 * requested before re-indexing, stops runs that are held elsewhere. Only the call that set the
 * flag clears it, in the finally block, so a skipped call never releases another call's claim.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Quartz;
using Dratavo.IoT.LoggingService.Api.Settings;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses;

namespace Dratavo.IoT.LoggingService.Api.Jobs //Converted to .net 6.0
{
    public class DatabaseReIndexJob : IJob
    {
        private const string DatabaseReIndexSynchronizedProcessId = "LogsDatabaseReIndex";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// These fields are static so the guard holds across every instance of this job; started is
        /// read and written only under this lock.
        /// </summary>
        private static object progressLocker = new object();

        private static bool started = false;

        private ILogDatabaseService LogDatabaseService { get; }

        private ISynchronizedProcessesService SynchronizedProcessesService { get; }

        public DatabaseReIndexJob(ILogDatabaseService logDatabaseService, ISynchronizedProcessesService synchronizedProcessesService)
        {
            LogDatabaseService = logDatabaseService;
            SynchronizedProcessesService = synchronizedProcessesService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // This is set only when this call claims the flag. A skipped call returns early with
            // ownsProgress false and leaves started untouched.
            var ownsProgress = false;
            try
            {
                lock (progressLocker)
                {
                    if (started)
                    {
                        Log.Debug("Database re-index job is already in progress, skip this call");
                        return;
                    }

                    started = true;
                    ownsProgress = true;
                }

                // A null result is treated as another process already running the re-index. await
                // using disposes the returned process after ReIndexAsync, including when it
                // throws.
                await using (ISynchronizedProcess? operatingProcess = await SynchronizedProcessesService.TryStartProcessAsync(DatabaseReIndexSynchronizedProcessId, false).ConfigureAwait(false))
                {
                    if (operatingProcess == null)
                    {
                        Log.Debug("Database re-index job is already started by different process, skip this call");
                        return;
                    }

                    Log.Debug("Database re-index job is started");
                    await LogDatabaseService.ReIndexAsync();
                }
            }
            finally
            {
                if (ownsProgress)
                {
                    lock (progressLocker)
                    {
                        started = false;
                    }
                }
            }
        }
    }
}
