/*
 * Quartz job that archives and trims the Logs table, deletes old archive files, and reindexes the
 * log database once a day from 01:00 local time. A static started flag under a lock stops runs
 * from overlapping in this process, and a named synchronized process stops them overlapping across
 * processes. If a call arrives while a run is in progress and archiving has been switched off,
 * that call cancels the running archival. Reindexing also needs a second lock that it shares with
 * partition bulk copy, and it is skipped while that lock is held.
 */
using System.Diagnostics;
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Common.SystemSynchronizedProcesses;
using Dratavo.IoT.LoggingService.Api.Services;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.LoggingService.Api.Jobs;

/// <summary>
/// Executes job to cleanup logs table which could be contribute to fast growing of logs database and
/// make whole database slow. As well as trigger standard database reindexing.
/// </summary>
public class DatabaseMaintenanceJob : IJob
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Describes Logs as the single table to archive; its name also selects the archive folder.
    /// </summary>
    private static readonly TruncationTableInfo LoggingServiceLogsTable = new("Logs", null, null, null);

    /// <summary>
    /// These fields are static so they are shared by every job instance Quartz creates; started is
    /// read and written only under progressLocker.
    /// </summary>
    private static object progressLocker = new object();
    private static bool started = false;

    private const string TableTruncationSynchronizedProcessId = "LogsTableTruncation";
    /// <summary>
    /// Static so the static CancelArchive can reach the token of the current run; each run replaces
    /// it with a new source.
    /// </summary>
    private static CancellationTokenSource cancellationTokenSourceArchive;
    private const int HourOfDayToReIndex = 1;
    /// <summary>
    /// Set after a reindex completes and cleared only by a run before HourOfDayToReIndex. Example:
    /// a run at 00:30 clears it, a run at 01:05 reindexes, and later runs that day skip.
    /// </summary>
    private static bool reIndexedToday;

    /// <summary>
    /// Instantiates a new instance of the <see cref="DatabaseMaintenanceJob"/> class
    /// </summary>
    /// <param name="settingsService">Settings Service</param>
    /// <param name="archivalUtilities">Archival utilities</param>
    /// <param name="synchronizedProcessesService">Synchronized Processes Service</param>
    /// <param name="telemetryService">Telemetry service</param>
    /// <param name="logDatabaseService">Log database service</param>
    public DatabaseMaintenanceJob(ISettingsService settingsService,
        IArchivalUtilities archivalUtilities,
        ISynchronizedProcessesService synchronizedProcessesService,
        ITelemetryService telemetryService,
        ILogDatabaseService logDatabaseService)
    {
        SettingsService = settingsService;
        ArchivalUtilities = archivalUtilities;
        SynchronizedProcessesService = synchronizedProcessesService;
        TeleHub = telemetryService.GetTelemetryHub<LogServerTelemetryHub>("LogServer");
        LogDatabaseService = logDatabaseService;
    }

    private ISettingsService SettingsService { get; }
    private IArchivalUtilities ArchivalUtilities { get; }
    private ISynchronizedProcessesService SynchronizedProcessesService { get; }
    private LogServerTelemetryHub TeleHub { get; }
    private ILogDatabaseService LogDatabaseService { get; }

    /// <summary>
    /// Executes the job to trim and reindex logs database.
    /// </summary>
    /// <param name="jobContext">Job execution context</param>
    public async Task Execute(IJobExecutionContext jobContext)
    {
        lock (progressLocker)
        {
            if (started)
            {
                Log.Debug("Logs table maintenance job is already in progress, skip this call");
                // Stop currently running archival when archiving is disabled.
                if (SettingsService.GetDatabaseTruncationConfigAsync().Result.Archive == false)
                {
                    CancelArchive();
                }
                return;
            }

            // Set before the lock is released, so a concurrent call sees it and returns.
            started = true;
        }

        try
        {
            cancellationTokenSourceArchive = new CancellationTokenSource();
            LogDatabaseTruncationConfig logDatabaseTruncationConfig = await SettingsService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);

            // A null result means another holder has the truncation lock; await using disposes the
            // process when the try block exits.
            await using ISynchronizedProcess? process = await SynchronizedProcessesService.TryStartProcessAsync(TableTruncationSynchronizedProcessId, true).ConfigureAwait(false);
            if (process is null)
            {
                Log.Debug("Logs table maintenance job is already started by different process, skip this call");
            }
            else
            {
                Log.Debug("Logs table maintenance job is started");
                Stopwatch jobStopwatch = Stopwatch.StartNew();
                Stopwatch truncateStopwatch = Stopwatch.StartNew();

                // Sets Enabled on the loaded config, so the archive step below runs whatever the
                // stored value is.
                EnsureTruncationSettingsAreEnabled(logDatabaseTruncationConfig);

                using (ITelemetryStopwatch? databaseMaintenaceTruncation = this.TeleHub?.StartDatabaseTruncation())
                {
                    string outputLogsArchiveBasePath = Paths.GetPathForArchive(LoggingServiceLogsTable.TableName);
                    // Turns the configured value into days: Weeks times 7, Months times 30, other
                    // units unchanged. Example: 2 Weeks gives 14.
                    int actualLogsTimeValueInDays = this.GetDbTimeUnitConversion(logDatabaseTruncationConfig.TimeUnit, logDatabaseTruncationConfig.TimeValue);

                    if (logDatabaseTruncationConfig.Enabled)
                    {
                        // A TimeValue of zero or less sends no age limit (null). Otherwise the day
                        // count becomes a TimeSpan, for example 14 days.
                        TimeSpan? maxAge = logDatabaseTruncationConfig.TimeValue > 0 ? new TimeSpan(actualLogsTimeValueInDays, 0, 0, 0) : null;

                        await this.ArchivalUtilities.TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(
                            LogDatabaseConstants.PartitionSyncLockId,
                            process.QueryDbConnection,
                            logDatabaseTruncationConfig.Archive,
                            logDatabaseTruncationConfig.SizeInGb,
                            maxAge,
                            outputLogsArchiveBasePath, LoggingServiceLogsTable,
                            cancellationTokenSourceArchive.Token)
                            .ConfigureAwait(false);
                    }

                    // Days in one unit (1, 7 or 30, else 0), passed with the raw count and the
                    // unit name so the utility can work out the cutoff.
                    int deleteArchivesAfterDays = this.GetActualDaysFromTimeUnit(logDatabaseTruncationConfig.DeleteArchivesTimeUnit);
                    string deleteArchivesAfterTimeUnit = logDatabaseTruncationConfig.DeleteArchivesTimeUnit.ToString();
                    if (!this.ArchivalUtilities.DeleteArchivedFiles(logDatabaseTruncationConfig.DeleteArchives, deleteArchivesAfterDays, logDatabaseTruncationConfig.DeleteArchivesTimeValue, deleteArchivesAfterTimeUnit, outputLogsArchiveBasePath))
                    {
                        Log.Error("Logs table maintenance Could not delete logs archived zip files");
                    }
                }

                Log.Debug($"Logs table maintenance truncation done in {truncateStopwatch.ElapsedMilliseconds} ms");

                // Execute obligatory database reindexing once a day, starting from the configured hour.
                DateTimeOffset currentLocalTime = DateTimeOffset.Now;
                // Uses local time, so the once-a-day window follows the server's time zone.
                if (currentLocalTime.Hour >= HourOfDayToReIndex)
                {
                    if (!reIndexedToday)
                    {
                        DatabaseReindexingConfig reindexingConfiguration = await this.SettingsService.GetDatabaseReindexingConfigAsync();
                        Stopwatch reindexStopwatch = Stopwatch.StartNew();

                        Log.Debug("Logs table maintenance ReIndex started, with timeout of {reindexingRequestTimeoutSec}", reindexingConfiguration.ReindexingRequestTimeoutSec);

                        // If the bulk-copy lock is held, the return exits Execute at once. The
                        // finally block still clears started, and reIndexedToday stays false, so
                        // the next run tries again.
                        await using (ISynchronizedProcess? processDb = await SynchronizedProcessesService.TryStartProcessAsync("connect_bulkCopy_partition_lock_for_Logs", true, true).ConfigureAwait(false))
                        {
                            if (processDb is null)
                            {
                                Log.Debug("Logs table maintenance ReIndex skipped, partition bulk copy lock is held");
                                return;
                            }

                            using (ITelemetryStopwatch? databaseMaintenanceReindex = this.TeleHub?.StartDatabaseReIndex())
                            {
                                await this.LogDatabaseService.ReIndexAsync(reindexingConfiguration);
                            }
                        }

                        // Reached only after ReIndexAsync finishes; an exception skips it, so a
                        // failed reindex is retried on a later run.
                        reIndexedToday = true;
                        Log.Debug($"Logs table maintenance ReIndex done in {reindexStopwatch.ElapsedMilliseconds} ms");
                    }
                }
                else
                {
                    // Runs before the reindex hour and arms the next day's reindex.
                    reIndexedToday = false;
                }

                Log.Information($"Logs table maintenance job is done in {jobStopwatch.ElapsedMilliseconds} ms");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to successfully complete Logs table maintenance DatabaseMaintenanceJob");
            // Rethrown after logging so Quartz sees the run as failed.
            throw;
        }
        finally
        {
            // Runs on success, on an early return and on an exception, so a failed run never
            // leaves the job blocked.
            lock (progressLocker)
            {
                started = false;
            }
        }
    }

    /// <summary>
    /// Does nothing if no run has created a token source yet; otherwise it signals the token passed
    /// to the archival call.
    /// </summary>
    public static void CancelArchive()
    {
        Log.Information("Stopping Archival");
        cancellationTokenSourceArchive?.Cancel();
    }

    /// <summary>
    /// Days in one unit of the given TimeUnit, with 0 for any unit not listed.
    /// </summary>
    private int GetActualDaysFromTimeUnit(TimeUnit timeUnit) => timeUnit switch
    {
        TimeUnit.Days => 1 * 1,
        TimeUnit.Weeks => 7 * 1,
        TimeUnit.Months => 30 * 1,
        _ => 0
    };

    /// <summary>
    /// Multiplies the count by the days in its unit: 3 Months gives 90, and unlisted units pass
    /// through unchanged.
    /// </summary>
    private int GetDbTimeUnitConversion(TimeUnit timeUnit, int dbTimeValue)
    {
        int time = dbTimeValue;

        switch (timeUnit)
        {
            case TimeUnit.Days:
                break;
            case TimeUnit.Weeks:
                time *= 7;
                break;
            case TimeUnit.Months:
                time *= 30;
                break;
        }

        return time;
    }

    /// <summary>
    /// Changes the passed config object itself, not the stored settings.
    /// </summary>
    private static void EnsureTruncationSettingsAreEnabled(IDbTruncationConfig config) => config.Enabled = true;
}
