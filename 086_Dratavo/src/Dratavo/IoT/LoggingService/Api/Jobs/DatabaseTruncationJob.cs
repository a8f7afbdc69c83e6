/*
 * Archives and trims the Logs table as a Quartz job, then prunes old archive files. Like the
 * re-index job, it skips overlapping runs through a lock-guarded static flag and skips runs held
 * elsewhere through a named synchronized process. When truncation is enabled, rows are archived to
 * CSV under the Logs archive path, with an optional age limit derived from the configured unit.
 * Archive deletion runs whether or not truncation is enabled. Failures are logged and rethrown,
 * and only the call that set the flag clears it.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Quartz;
using Dratavo.IoT.LoggingService.Api.Services;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.NetStandardCommon.Archival;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.SystemSynchronizedProcesses;

namespace Dratavo.IoT.LoggingService.Api.Jobs //Converted to .net 6.0
{
    public class DatabaseTruncationJob : IJob
    {
        private const string LoggingServiceLogsTableName = "Logs";
        private const string TableTruncationSynchronizedProcessId = "LogsTableTruncation";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private static object progressLocker = new object();

        private static bool started = false;

        private ISettingsService SettingsService { get; }

        private IArchivalUtilities ArchivalUtilities { get; }

        private ISynchronizedProcessesService SynchronizedProcessesService { get; }

        public DatabaseTruncationJob(ISettingsService settingsService, IArchivalUtilities archivalUtilities, ISynchronizedProcessesService synchronizedProcessesService)
        {
            SettingsService = settingsService;
            ArchivalUtilities = archivalUtilities;
            SynchronizedProcessesService = synchronizedProcessesService;
        }

        /// <summary>
        /// Runs the database truncation job.
        /// </summary>
        /// <param name="jobContext">The job context.</param>
        /// <returns>The asynchronous work.</returns>
        public async Task Execute(IJobExecutionContext jobContext)
        {
            var ownsProgress = false;
            try
            {
                lock (progressLocker)
                {
                    if (started)
                    {
                        Log.Debug($"Logs table truncation job is already in progress, skip this call");
                        return;
                    }

                    started = true;
                    ownsProgress = true;
                }

                // The config is read before the synchronized process is requested, so a settings
                // failure reaches the catch without ever taking the process.
                var truncationConfig = await SettingsService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);

                // This call passes true, where the re-index job passes false. The process also
                // supplies the database connection used for archiving, and it is disposed when the
                // block ends.
                await using (ISynchronizedProcess? operatingProcess = await SynchronizedProcessesService
                    .TryStartProcessAsync(TableTruncationSynchronizedProcessId, true).ConfigureAwait(false))
                {
                    if (operatingProcess == null)
                    {
                        Log.Debug($"Logs table truncation job is already started by different process, skip this call");
                        return;
                    }

                    Log.Debug($"Logs table truncation job is started");

                    string savePath = Paths.GetPathForArchive(LoggingServiceLogsTableName);

                    // For example, Week with value 3 gives 21 days and Month with value 2 gives
                    // 60, while Day keeps 3 as 3.
                    int actualDays = GetDbTimeUnitConversion(truncationConfig.TimeUnit, truncationConfig.TimeValue);
                    if (truncationConfig.Enabled)
                    {
                        // A TimeValue of zero or less passes null, so no age limit reaches the
                        // archiver. Otherwise a value of 21 becomes a TimeSpan of 21 days.
                        TimeSpan? deleteOlderThan = truncationConfig.TimeValue > 0
                            ? new TimeSpan(actualDays, 0, 0, 0)
                            : null;

                        await ArchivalUtilities.TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(
                            operatingProcess.QueryDbConnection,
                            truncationConfig.Archive,
                            truncationConfig.SizeInGb,
                            deleteOlderThan,
                            savePath,
                            LoggingServiceLogsTableName).ConfigureAwait(false);
                    }

                    // Only the unit is converted to days here; the value and the unit name are
                    // passed separately to DeleteArchivedFiles.
                    int daysToKeepZipDB = GetActualDaysFromTimeUnit(truncationConfig.DeleteArchivesTimeUnit);
                    string timeUnitStr = truncationConfig.DeleteArchivesTimeUnit.ToString();
                    // A false result is only logged and does not fail the job.
                    if (!ArchivalUtilities.DeleteArchivedFiles(truncationConfig.DeleteArchives, daysToKeepZipDB, truncationConfig.DeleteArchivesTimeValue, timeUnitStr, savePath))
                    {
                        Log.Error($"Could not delete logs archived zip files");
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrowing after logging lets the scheduler see the failure, and the finally
                // block still clears the flag.
                Log.Error($"Failed to successfully complete DatabaseTruncationJob", e);
                throw;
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

        /// <summary>
        /// Maps Day to 1, Week to 7 and Month to 30; any other unit falls through and gives 0.
        /// </summary>
        private int GetActualDaysFromTimeUnit(TimeUnit timeUnit)
        {
            int days = 0;

            switch (timeUnit)
            {
                case TimeUnit.Day:
                    days = 1;
                    break;
                case TimeUnit.Week:
                    days = 7;
                    break;
                case TimeUnit.Month:
                    days = 30;
                    break;
            }

            return days;
        }

        /// <summary>
        /// Multiplies by 7 for Week and by 30 for Month; every other unit returns the value
        /// unchanged as days.
        /// </summary>
        private int GetDbTimeUnitConversion(TimeUnit timeUnit, int dbTimeValue)
        {
            int actualDays = dbTimeValue;
            switch (timeUnit)
            {
                case TimeUnit.Week:
                    actualDays *= 7;
                    break;
                case TimeUnit.Month:
                    actualDays *= 30;
                    break;
            }

            return actualDays;
        }
    }
}
