/*
 * Runs one pass of database housekeeping each time Quartz fires it. It loads the truncation
 * settings and forces the four truncation categories on. It then trims device state history,
 * device certificate history, audit history and the activity tables, in that order, and each of
 * these steps reports its own errors as browser notifications. A static semaphore stops two passes
 * from overlapping, and a static flag limits index rebuilding to once a day from 1 am. Rebuilding
 * is handed to the action scheduler, whose delegate visits each connection in dbReindexingInfos,
 * takes that database's partition locks on one transaction, rebuilds indexes, then releases the
 * locks, commits and closes.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.Telemetry;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    /// <summary>
    /// Job that checks and performs database maintenance jobs.
    /// First it checks if any historical data in the Database should be truncated and/or archived. It then checks if audit history table rows should be truncated and/or archived.
    /// Then, once a day after 1 am, it performs (re-indexing operations) on the database.
    /// </summary>
    public class DatabaseMaintenanceJob : IJob
    {
        /// <summary>
        /// Logger tagged with this class as its source context, shared by every instance.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Single-slot gate shared across instances; Execute tries it without waiting, so a second
        /// concurrent run exits at once instead of queuing.
        /// </summary>
        private static readonly SemaphoreSlim DbMaintenanceSync = new(1, 1);
        /// <summary>
        /// Lock id for audit-history partition work; used both when archiving audit rows and when
        /// locking the audit database for re-indexing.
        /// </summary>
        private static readonly string AuditHistoryPartitionSyncLockId = Services.Database.AuditLogging.AuditLoggingDatabaseService.PartitionSyncLockId;
        /// <summary>
        /// Lock id for activity-tracking partition work; used both when truncating activity tables
        /// and when locking the main database for re-indexing.
        /// </summary>
        private static readonly string ActivityTrackingPartitionSyncLockId = ActivityTrackingDatabaseService.PartitionSyncLockId;
        /// <summary>
        /// Local-time hour from which the daily re-index may run; any run before this hour clears
        /// reIndexedToday instead.
        /// </summary>
        private const int HourOfDayToReIndex = 1;
        /// <summary>
        /// Static so it outlives a single job instance; it is set only inside the scheduled
        /// re-index delegate and cleared by any run before HourOfDayToReIndex.
        /// </summary>
        private static bool reIndexedToday;

        /// <summary>
        /// Sub-folder name passed to Paths.GetPathForArchive for audit-history CSVs.
        /// </summary>
        private readonly string AuditHistoryArchiveFolder = "AuditHistories";
        /// <summary>
        /// Parent table for audit archival; it is paired with AuditHistoryChildTable through the
        /// "AuditLogId" key in TryTruncateAuditHistoryAsync.
        /// </summary>
        private readonly TruncationTableInfo AuditHistoryTable = new TruncationTableInfo("AuditLogs");
        private readonly TruncationTableInfo AuditHistoryChildTable = new TruncationTableInfo("AuditTargets");

        /// <summary>
        /// Sub-folder name passed to Paths.GetPathForArchive for device certificate history CSVs.
        /// </summary>
        private readonly string DeviceCertsArchiveFolder = "DeviceCertsHistories";
        /// <summary>
        /// Table whose name is handed to the single-table CSV archiver in CheckDeviceCertsAsync.
        /// </summary>
        private readonly TruncationTableInfo DeviceCertsHistoryTable = new("CertificateHistories");

        /// <summary>
        /// Tables truncated together under the activity-tracking partition lock. Every entry has
        /// the same column and partition arguments and differs only in table name, with Activities
        /// listed last.
        /// </summary>
        private readonly TruncationTableInfo[] ActivityTrackingTables =
        [
            new TruncationTableInfo("ActivityArtefacts", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS"),
            new TruncationTableInfo("ActivityExecutions", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS"),
            new TruncationTableInfo("ActivityTargets", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS"),
            new TruncationTableInfo("ActivityActions", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS"),
            new TruncationTableInfo("ActivityInitiators", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS"),
            new TruncationTableInfo("Activities", "CreatedAt", "MS_Activity_SlidingWindowPF", "MS_Activity_SlidingWindowPS")
        ];

        /// <summary>
        /// Connection string for each database to re-index, mapped to the partition lock ids taken
        /// before its indexes are rebuilt. The historical database has an empty list, so it is
        /// rebuilt without taking any partition lock.
        /// </summary>
        private readonly Dictionary<ConnectionStrings, List<string>> dbReindexingInfos = new()
        {
            {
                MSParameterInfo.SqlConnectionStringMain,
                new List<string> { ActivityTrackingPartitionSyncLockId }
            },
            { MSParameterInfo.SqlConnectionStringHistorical, [] },
            {
                MSParameterInfo.SqlConnectionStringAudit,
                new List<string> { AuditHistoryPartitionSyncLockId }
            }
        };

        public DatabaseMaintenanceJob(
            IMsDbContextFactory dbContextFactory,
            IHistoricalStateDatabaseService historicalStateDatabaseService,
            ISettingsService settingsService,
            IBrowserNotificationService browserNotificationService,
            IArchivalUtilities archivalUtilities,
            IAuditLoggingDatabaseService auditLoggingDatabaseService,
            IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
            ITelemetryService telemetryService,
            IActionScheduler actionScheduler)
        {
            // The telemetry hub is resolved once per job instance; every call on it uses ?. so the
            // job still runs if the service returns null.
            TeleHub = telemetryService.GetTelemetryHub<DatabaseMaintenanceJobTelemetryHub>(DatabaseMaintenanceJobTelemetryHub.HubId);
            DbContextFactory = dbContextFactory;
            HistoricalStateDatabaseService = historicalStateDatabaseService;
            SettingsService = settingsService;
            BrowserNotificationService = browserNotificationService;
            ArchivalUtilities = archivalUtilities;
            AuditLoggingDatabaseService = auditLoggingDatabaseService;
            DeviceCertificateDatabaseService = deviceCertificateDatabaseService;
            ActionScheduler = actionScheduler;
        }

        private IMsDbContextFactory DbContextFactory { get; }
        private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
        private IAuditLoggingDatabaseService AuditLoggingDatabaseService { get; }
        private ISettingsService SettingsService { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private IArchivalUtilities ArchivalUtilities { get; }
        private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; }
        private DatabaseMaintenanceJobTelemetryHub TeleHub { get; }
        private IActionScheduler ActionScheduler { get; }

        public async Task Execute(IJobExecutionContext jobContext)
        {
            Log.Information("Executing database maintenance job");
            // WaitAsync(0) returns false immediately when the slot is taken. The return sits
            // before the try, so Release in finally runs only after a successful acquire.
            if (!await DbMaintenanceSync.WaitAsync(0).ConfigureAwait(false))
            {
                // If we are already in maintenance prevent double run.
                Log.Error("Database maintenance job is already in progress");
                return;
            }
            try
            {
                // Counts every run that got past the gate, whether or not it later fails.
                TeleHub?.JobRun();
                var context = DbContextFactory.CreateNewApplicationDbContext();
                // The context is disposed after the truncation steps and after the re-index is
                // handed to the scheduler.
                await using (context)
                {
                    var truncationConfig = await SettingsService.GetDatabaseTruncationConfigAsync(context).ConfigureAwait(false);
                    // Overwrites Enabled on the loaded settings object so that the Enabled checks
                    // in the four steps below see true for every category.
                    EnsureTruncationSettingsAreEnabled(truncationConfig);
                    // The four steps run one after another, each timed by a stopwatch disposed at
                    // the end of its using. Each step's try block catches and reports its own
                    // failures, so an exception reaching the catch below comes from settings
                    // loading or re-index scheduling.
                    using (TeleHub?.StartHistoricalDataProcessing()) await CheckHistoricalDataAsync(truncationConfig);
                    using (TeleHub?.StartDeviceCertificatesProcessing()) await CheckDeviceCertsAsync(context, truncationConfig);
                    using (TeleHub?.StartAuditHistoryProcessing()) await TryTruncateAuditHistoryAsync(truncationConfig);
                    using (TeleHub?.StartActivitiesTablesProcessing()) await TryTruncateActivitiesTablesAsync(truncationConfig);
                    // Example with local time: a run at 00:30 clears the flag; a run at 01:00 then
                    // schedules the re-index, and later runs that day skip it once the scheduled
                    // delegate has set the flag.
                    if (DateTimeOffset.Now.Hour >= HourOfDayToReIndex)
                    {
                        // A user may set the data-truncation happen earlier in the day, but we don't reindex multiple times a day
                        if (!reIndexedToday)
                        {
                            await RunReIndexingAsync(context);
                        }
                    }
                    else
                    {
                        // After midnight when time is less than 1 am we can again run a reindex
                        // Reset the flag to indicate reindex might be needed and schedule will ensure runs the job at 1 AM
                        reIndexedToday = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Counts the failure, logs it, then rethrows so Quartz sees the job as failed;
                // finally still frees the semaphore.
                TeleHub?.CountFailures();
                Log.Error(ex, "Failed to truncate and/or reindex databases");
                throw;
            }
            finally
            {
                DbMaintenanceSync.Release();
            }
        }

        private async Task RunReIndexingAsync(ApplicationDbContext context)
        {
            // Reindexing settings are read on the caller's context before scheduling, so the
            // delegate uses the timeout captured here.
            var config = await SettingsService.GetDatabaseReindexingConfigAsync(context);
            // Hands the work to the action scheduler as hard maintenance under the name
            // "DbReindexing"; when the delegate actually runs is decided by the scheduler.
            await ActionScheduler.ScheduleDbHardMaintenanceAsync("DbReindexing", async actionRequest =>
            {
                using (TeleHub?.StartDatabaseReIndexTracing())
                using (TeleHub?.StartDatabaseReIndex())
                {
                    var swReindex = System.Diagnostics.Stopwatch.StartNew();
                    Log.Debug("Tables maintenance ReIndex started");
                    // Databases are rebuilt one at a time. ReIndexDbsAsync logs its own failures
                    // instead of throwing, so one failing database does not stop the next.
                    foreach (var info in dbReindexingInfos)
                    {
                        await ReIndexDbsAsync(info.Key, info.Value, config.ReindexingRequestTimeoutSec);
                    }
                    // Set after all databases were visited, even if some of them logged a re-index
                    // failure, so failures are not retried until the next day.
                    reIndexedToday = true;
                    Log.Debug($"Table maintenance ReIndex done in {swReindex.ElapsedMilliseconds} ms");
                }
            });
        }

        /// <summary>
        /// Shared archive housekeeping: compresses older archived files in the given folder, then,
        /// when settings are given, deletes archives past the configured age. errorCodeMap turns
        /// each archival status into the caller's ErrorCode for the notification.
        /// </summary>
        private void CheckCompressionAndArchival(DatabaseTruncationConfigView truncationConfig,
            string archiveFolder, Func<ArchivalStatusCode, ErrorCode> errorCodeMap)
        {
            // Compress archived files
            var compressSuccessStatus = ArchivalUtilities.CompressOlderArchivedFiles(Paths.GetPathForArchive(archiveFolder), false);
            // A compression failure is only reported; the deletion below still runs.
            if (!compressSuccessStatus)
            {
                Log.Error("Could not compress archived csv files");
                BrowserNotificationService.SendSimpleErrorNotification(
                    BrowserNotificationType.ArchivalFailure,
                    errorCodeMap.Invoke(ArchivalStatusCode.ArchiveCompressionFailure),
                    "Could not compress archived csv files");
            }

            // Delete archived zip files
            if (truncationConfig != null)
            {
                // Age is passed as a days-per-unit factor plus the raw value and unit name; for
                // example, Weeks with value 3 gives factor 7 and value 3.
                var deleteSuccessStatus = ArchivalUtilities.DeleteArchivedFiles(truncationConfig.DeleteArchives,
                GetActualDaysFromTimeUnit(truncationConfig.DeleteArchivesTimeUnit), truncationConfig.DeleteArchivesTimeValue,
                truncationConfig.DeleteArchivesTimeUnit.ToString(), Paths.GetPathForArchive(archiveFolder));

                if (!deleteSuccessStatus)
                {
                    Log.Error("Could not delete rule history archived zip files");

                    BrowserNotificationService.SendSimpleErrorNotification(
                        BrowserNotificationType.ArchivalFailure,
                        errorCodeMap.Invoke(ArchivalStatusCode.ArchiveDeletionFailure),
                        "Could not delete archived zip files");
                }
            }
        }

        /// <summary>
        /// Skips when device history truncation is off. Otherwise it delegates cleanup to the
        /// historical state service through a blocking scheduler and turns the returned archival
        /// status into a success or error notification.
        /// </summary>
        private async Task CheckHistoricalDataAsync(DatabaseTruncationConfigView truncationConfig)
        {
            // Check and truncate and archive the state history in the DB
            if (!truncationConfig.DeviceHistory.Enabled)
            {
                Log.Debug("Historical data cleanup not enabled.");
                return;
            }

            try
            {
                // NOTE: Just like any other database operations, I need to synchronize this one
                // Not that ActionScheduler prevents concurrent call, but we want it to take priority over any lengthy partition operations
                // Utilized blocking scheduling for this
                var msgDetails = new DatabaseOperationScheduler(
                    "Historical data truncation",
                    ActionScheduler,
                    true
                );
                // The service returns a status instead of throwing on ordinary archival problems;
                // exceptions still land in the catch below.
                var archiveFailureCode = await HistoricalStateDatabaseService.DBCleanupAsync(truncationConfig, msgDetails);
                if (archiveFailureCode == ArchivalStatusCode.Success)
                {
                    BrowserNotificationService.SendSimpleNotification(BrowserNotificationType.StateHistoryTruncationSuccess);
                }
                else if (archiveFailureCode != ArchivalStatusCode.ArchivalNotRequired)
                {
                    BrowserNotificationService.SendSimpleErrorNotification(
                        BrowserNotificationType.ArchivalFailure,
                        GetErrorCodeFromArchiveFailureCodeForDeviceHistory(archiveFailureCode), "Archival failure for Logs");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in State History truncation and archival");
                BrowserNotificationService.SendSimpleErrorNotification(
                     BrowserNotificationType.ArchivalFailure,
                    ErrorCode.GenericArchivalErrorForDeviceHistory,
                    "Could not process data archival and truncation for device history");
            }
        }

        /// <summary>
        /// Counts the certificate-history rows that exceed the age or size limit, archives them to
        /// CSV when archiving is on, then truncates them. Compression and deletion of older
        /// archives run even when no rows qualify.
        /// </summary>
        private async Task CheckDeviceCertsAsync(ApplicationDbContext context, DatabaseTruncationConfigView truncationConfig)
        {
            if (!truncationConfig.DeviceCertsHistory.Enabled)
            {
                Log.Debug("Device certs data cleanup not enabled.");
                return;
            }
            try
            {
                var config = truncationConfig.DeviceCertsHistory;
                // Null when TimeValue is zero or less, which the service receives as no age limit.
                var maxAgeSpan = GetMaxDataAgeTimeSpan(config);
                var numberOfRowsToTruncate = await DeviceCertificateDatabaseService.GetNumberOfRowsToTruncateAsync(context, maxAgeSpan, config.SizeInGb);

                Log.Debug("Found {NumberOfRowsToTruncate} rows to truncate for device certs history", numberOfRowsToTruncate);
                // A count of zero skips both archival and truncation, but not the archive
                // housekeeping at the end.
                if (numberOfRowsToTruncate > 0)
                {
                    if (config.Archive)
                    {
                        var archiveFolder = Paths.GetPathForArchive(DeviceCertsArchiveFolder);
                        var archivalStatusCode = await ArchivalUtilities.ArchiveSqlDataToCsvForSingleTableAsync(
                            MSParameterInfo.SqlConnectionStringMain.connectionStringUseable,
                            numberOfRowsToTruncate,
                            archiveFolder,
                            DeviceCertsHistoryTable.TableName,
                            "GeneratedDateTime");

                        // Rows are deleted only after a successful archive.
                        if (archivalStatusCode != ArchivalStatusCode.Success)
                        {
                            Log.Error("Failed to archive Device Certs history: {ArchivalStatusCode}", archivalStatusCode);
                            BrowserNotificationService.SendSimpleErrorNotification(
                                BrowserNotificationType.ArchivalFailure,
                                GetErrorCodeForDeviceCertsHistory(archivalStatusCode),
                                $"Failed to archive Device Certs history: {archivalStatusCode}");
                            // Returning here leaves the rows in place and also skips compression
                            // and deletion of older archives for this run.
                            return;
                        }

                        Log.Information("Successfully archived Device cert history to {ArchiveFolder}", archiveFolder);
                    }

                    // Deletes the same number of rows that was counted and archived above.
                    await DeviceCertificateDatabaseService.TruncateHistoryAsync(context, numberOfRowsToTruncate);
                    Log.Information("Successfully truncated Device cert history");
                    BrowserNotificationService.SendSimpleNotification(BrowserNotificationType.DeviceCertsTruncationSuccess);
                }

                // Reuses the device-certs error mapping, so ArchiveCompressionFailure and
                // ArchiveDeletionFailure become device-certs error codes.
                CheckCompressionAndArchival(truncationConfig, DeviceCertsArchiveFolder, GetErrorCodeForDeviceCertsHistory);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when truncating Device Certs History");
                BrowserNotificationService.SendSimpleErrorNotification(
                     BrowserNotificationType.ArchivalFailure,
                    ErrorCode.GenericArchivalErrorForDeviceCertsHistory,
                    "Could not process data archival and truncation for device certs history");
            }
        }

        /// <summary>
        /// Archives and truncates audit rows only when audit truncation is enabled, then always
        /// applies archive-file deletion for the audit folder. Exceptions are logged and reported,
        /// not rethrown.
        /// </summary>
        private async Task TryTruncateAuditHistoryAsync(DatabaseTruncationConfigView truncationConfig)
        {
            // Check and truncate and archive the audit history in the audit DB
            try
            {
                Log.Debug("Audit history truncation job is started");
                var config = truncationConfig.AuditHistory;
                string pathForArchives = Paths.GetPathForArchive(AuditHistoryArchiveFolder);

                if (config.Enabled)
                {
                    // The connection comes from the audit database service and is disposed when
                    // the if block ends.
                    using var sqlConnection = await AuditLoggingDatabaseService.CreateAndOpenConnectionAsync(MSParameterInfo.SqlConnectionStringAudit.connectionStringUseable)
                                                                               .ConfigureAwait(false);
                    // Handles the parent and child audit tables as a partitioned pair linked by
                    // "AuditLogId" under the audit partition lock; whether rows are archived
                    // before removal follows config.Archive.
                    await ArchivalUtilities.TryArchiveSqlDataToCsvForMultipleTablesPartitionedAsync(
                                               AuditHistoryPartitionSyncLockId,
                                               sqlConnection,
                                               config.Archive,
                                               config.SizeInGb,
                                               GetMaxDataAgeTimeSpan(config),
                                               pathForArchives,
                                               AuditHistoryTable,
                                               AuditHistoryChildTable,
                                               "AuditLogId",
                                               CancellationToken.None).ConfigureAwait(false);
                }

                // Runs whether or not truncation was enabled, so old archives are removed even
                // when audit truncation is off.
                if (!ArchivalUtilities.DeleteArchivedFiles(truncationConfig.DeleteArchives,
                                             GetActualDaysFromTimeUnit(truncationConfig.DeleteArchivesTimeUnit),
                                             truncationConfig.DeleteArchivesTimeValue,
                                             truncationConfig.DeleteArchivesTimeUnit.ToString(), pathForArchives))
                {
                    BrowserNotificationService.SendSimpleErrorNotification(
                        BrowserNotificationType.ArchivalFailure,
                        ErrorCode.DeletionFailedForAuditHistoryArchivedFiles,
                        "Could not delete logs archived zip files of Audit History");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when truncating Audit History");
                BrowserNotificationService.SendSimpleErrorNotification(
                    BrowserNotificationType.ArchivalFailure,
                    ErrorCode.GenericArchivalErrorForAuditHistory,
                    "Could not process data archival and truncation for audit history");
            }
        }

        /// <summary>
        /// Truncates the activity tables with no archival step, using the RuleHistory size and age
        /// limits; failures are logged and reported, not rethrown.
        /// </summary>
        private async Task TryTruncateActivitiesTablesAsync(DatabaseTruncationConfigView truncationConfig)
        {
            try
            {
                Log.Debug("Activity tables truncation job is started");
                // Using existing RuleHistory configs for the activity tables
                var config = truncationConfig.RuleHistory;
                if (config.Enabled)
                {
                    // Use a dedicated connection for truncation
                    using var sqlConnection = new SqlConnection(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable);
                    await sqlConnection.OpenAsync();
                    // All activity tables are handled in one partitioned call under the
                    // activity-tracking lock, the same lock taken for the main database during
                    // re-indexing.
                    await ArchivalUtilities.TryTruncateMultipleTablesPartitionedAsync(
                        ActivityTrackingPartitionSyncLockId,
                        sqlConnection,
                        config.SizeInGb,
                        GetMaxDataAgeTimeSpan(config),
                        ActivityTrackingTables,
                        CancellationToken.None
                    ).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when truncating Activity tables");
                BrowserNotificationService.SendSimpleErrorNotification(
                    BrowserNotificationType.ArchivalFailure,
                    ErrorCode.GenericArchivalErrorForActivityTables,
                    "Could not process data truncation for Activity tables");
            }
        }

        /// <summary>
        /// Converts a stored time value into days: Weeks multiplies by 7 and Months by 30, while
        /// Days and any other unit return the value unchanged. For example, (Months, 2) gives 60
        /// and (Weeks, 3) gives 21.
        /// </summary>
        public static int GetDbTimeUnitConversion(TimeUnit timeUnit, int dbTimeValue)
        {
            var timeValue = dbTimeValue;
            switch (timeUnit)
            {
                case TimeUnit.Weeks:
                    timeValue = timeValue * 7;
                    break;
                case TimeUnit.Months:
                    timeValue = timeValue * 30;
                    break;
            }
            return timeValue;
        }

        // Map archive status to the correct bit of Error Code
        private ErrorCode GetErrorCodeFromArchiveFailureCodeForDeviceHistory(ArchivalStatusCode archivalStatusCode)
        {
            // Default for unmapped statuses; TruncationFailure also maps to this generic code.
            ErrorCode statusCode = ErrorCode.GenericArchivalErrorForDeviceHistory;
            switch (archivalStatusCode)
            {
                case ArchivalStatusCode.CsvCreationFailure:
                    statusCode = ErrorCode.DeviceHistoryCsvCreationFailure;
                    break;
                case ArchivalStatusCode.TruncationFailure:
                    statusCode = ErrorCode.GenericArchivalErrorForDeviceHistory;
                    break;
                case ArchivalStatusCode.DeletionFailure:
                    statusCode = ErrorCode.DeletionFailedForDeviceHistoryArchivedFiles;
                    break;
                case ArchivalStatusCode.CompressionFailure:
                    statusCode = ErrorCode.CompressionFailedForDeviceHistoryArchivedFiles;
                    break;
            }
            return statusCode;
        }

        /// <summary>
        /// The archive-level compression and deletion statuses share error codes with the plain
        /// compression and deletion statuses; anything unlisted becomes the generic device-certs
        /// code.
        /// </summary>
        private static ErrorCode GetErrorCodeForDeviceCertsHistory(ArchivalStatusCode archivalStatusCode)
        {
            return archivalStatusCode switch
            {
                ArchivalStatusCode.CsvCreationFailure => ErrorCode.DeviceCertsHistoryCsvCreationFailure,
                ArchivalStatusCode.CompressionFailure => ErrorCode.CompressionFailedForDeviceCertsHistoryArchivedFiles,
                ArchivalStatusCode.DeletionFailure => ErrorCode.DeletionFailedForDeviceCertsHistoryArchivedFiles,
                ArchivalStatusCode.ArchiveCompressionFailure => ErrorCode.CompressionFailedForDeviceCertsHistoryArchivedFiles,
                ArchivalStatusCode.ArchiveDeletionFailure => ErrorCode.DeletionFailedForDeviceCertsHistoryArchivedFiles,
                _ => ErrorCode.GenericArchivalErrorForDeviceCertsHistory
            };
        }


        /// <summary>
        /// Days per unit as a factor for archive-age checks: Days 1, Weeks 7, Months 30, and 0 for
        /// any other unit.
        /// </summary>
        public static int GetActualDaysFromTimeUnit(TimeUnit timeUnit)
        {
            // Assuming weeks as 7 Days and months as 30 Days due to these being the agreed upon terms within low-level truncation logic
            return timeUnit switch
            {
                TimeUnit.Days => 1,
                TimeUnit.Weeks => 7,
                TimeUnit.Months => 30,
                _ => 0
            };
        }

        /// <summary>
        /// Returns the maximum data age in days, or null when TimeValue is zero or less. For
        /// example, Weeks with 2 gives 14 days, and Months with 0 gives null.
        /// </summary>
        private static TimeSpan? GetMaxDataAgeTimeSpan(TruncationSettingsView config)
        {
            // Converted before the check; the check itself reads the raw TimeValue, and both share
            // the same sign.
            var timeValue = GetDbTimeUnitConversion(config.TimeUnit, config.TimeValue);
            if (config.TimeValue > 0)
            {
                return new TimeSpan(timeValue, 0, 0, 0);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Mutates the passed settings object in place so the four steps always pass their Enabled
        /// checks; nothing here writes the settings back to storage.
        /// </summary>
        private static void EnsureTruncationSettingsAreEnabled(DatabaseTruncationConfigView config)
        {
            config.DeviceHistory.Enabled = true;
            config.DeviceCertsHistory.Enabled = true;
            config.AuditHistory.Enabled = true;
            config.RuleHistory.Enabled = true;
        }

        // Re-indexing is required due to the item state table updates in it's lifetime. This generally causes
        // the index to be recomputed as we save the DB change with EF. This can effect performance of queries
        // from that table after some time, we can resolve this problem by:
        // 1) Using raw SQL queries for all query access to item states to bypass EF (we didnt want to do this)
        // 2) Manually re-inedxing the table information. (Chosen solution)
        // This re-index operation will loop through all tables and re-index all indexs on these, this could result in a slowdown
        // if the DB is large.
        private async Task ReIndexDbsAsync(ConnectionStrings connStr, List<string> paritionLocks, int requestTimeoutSec)
        {
            // Holds each acquired partition lock so finally can release every one of them, even if
            // acquisition stops partway through.
            List<BulkCopyPartitionSynchronizationHelper.SynchronizationContext> partitionLocks = [];

            SqlConnection? connection = null;
            SqlTransaction? lockTransaction = null;
            try
            {
                connection = new(connStr.connectionStringUseable);
                await connection.OpenAsync();
                // One transaction carries all partition locks for this database; the index rebuild
                // itself runs through SQLHelper on its own connection string, not on this
                // connection.
                lockTransaction = (SqlTransaction)await connection.BeginTransactionAsync();

                // We take these before the re-index so that the re-index effet can be used while they are held
                Log.Information("Getting locks for database re-index job for: {ConnStrConnectionStringLoggable}", connStr.connectionStringLoggable);
                foreach (var paritionLock in paritionLocks)
                {
                    // The helper may reuse the given transaction or return another one, so the
                    // latest transaction is kept and later committed in finally.
                    var context = await BulkCopyPartitionSynchronizationHelper.SynchronizePartitionOperationTryReuseTransactionAsync(paritionLock, connection, lockTransaction, true);
                    lockTransaction = context.Transaction;
                    partitionLocks.Add(context);
                }

                Log.Information("Executing database re-index job for: {ConnStrConnectionStringLoggable} with timeout of {requestTimeouSec}", connStr.connectionStringLoggable, requestTimeoutSec);
                // Rebuild output is a list of detail lines, each one logged; a timeout or error is
                // caught below and only logged.
                var details = await SQLHelper.CallRebuildIndexAsync(connStr.connectionStringUseable, requestTimeoutSec).ConfigureAwait(false);
                foreach (var detail in details)
                {
                    Log.Information("re-index: {Info}", detail);
                }
            }
            catch (Exception ex)
            {
                // Swallowed so the caller keeps going with the other databases.
                Log.Error(ex, "re-index failure");
            }
            finally
            {
                // Locks are released before the transaction is committed. Each release has its own
                // try so one failure does not skip the rest.
                foreach (var partitionLock in partitionLocks)
                {
                    try
                    {
                        await partitionLock.DisposeAsync();
                    }
                    catch (Exception)
                    {
                        Log.Error("Failed to release a partition lock for {ConnStrConnectionStringLoggable}", connStr.connectionStringLoggable);
                    }
                }
                try
                {
                    // Null when the connection or transaction could not be opened, in which case
                    // there is nothing to commit.
                    if (lockTransaction != null)
                    {
                        await lockTransaction.CommitAsync();
                    }
                }
                catch (Exception)
                {
                    Log.Error("Failed to commit partiton synchronization transaction for {ConnStrConnectionStringLoggable}", connStr.connectionStringLoggable);
                }
                try
                {
                    // Closed explicitly because this connection is not wrapped in a using
                    // statement.
                    if (connection != null)
                    {
                        await connection.CloseAsync();
                    }
                }
                catch (Exception)
                {
                    Log.Error("Failed to close connection for {ConnStrConnectionStringLoggable}", connStr.connectionStringLoggable);
                }
            }
        }
    }
}
