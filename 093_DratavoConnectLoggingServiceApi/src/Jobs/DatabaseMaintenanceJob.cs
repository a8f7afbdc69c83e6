/*
 * Quartz job that archives and truncates the Logs table from the truncation settings, deletes old
 * archive files, and reindexes once a day from 01:00. Overlapping runs inside one process are
 * blocked by a static started flag under progressLocker. Runs in other processes are excluded
 * through a named synchronized-process lock. The started flag, the reindex flag and the archive
 * cancellation source are static and shared by all job instances, so CancelArchive stops the
 * archival of whichever run is active.
 */
namespace Dratavo.Connect.LoggingService.Api.Jobs
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using Quartz;
	using Serilog;
	using Dratavo.Connect.Common.Archival;
	using Dratavo.Connect.Common.Settings;
	using Dratavo.Connect.Common.SystemSynchronizedProcesses;
	using Dratavo.Connect.LoggingService.Api.Services;
	using Dratavo.Connect.LoggingService.Database;
	using Dratavo.Connect.LoggingService.Utilities.Telemetry;
	using Dratavo.Connect.ManagementServer.DataStructures.Settings;
	using Dratavo.Connect.Telemetry;
	using MethodBase = System.Reflection.MethodBase;

	public class DatabaseMaintenanceJob : IJob
	{
		private const string TableTruncationSynchronizedProcessId = "LogsTableTruncation";
		private const int HourOfDayToReIndex = 1;

		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		private static readonly TruncationTableInfo LoggingServiceLogsTable = new TruncationTableInfo("Logs");

		/// <summary>
		/// Set after a successful reindex and cleared by any run before 01:00, so reindexing
		/// happens at most once per day.
		/// </summary>
		private static bool reIndexedToday;
		/// <summary>
		/// Replaced at the start of every run; static so that the static CancelArchive can reach
		/// the token passed to the running archive.
		/// </summary>
		private static CancellationTokenSource cancellationTokenSourceArchive;

		private static object progressLocker = new object();
		private static bool started = false;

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

		/// <inheritdoc />
		public async Task Execute(IJobExecutionContext jobContext)
		{
			// A trigger that arrives while a run is active does no work; it only re-reads the
			// settings and cancels the running archive if archiving has since been switched off.
			lock (progressLocker)
			{
				if (started)
				{
					Log.Debug("Logs table maintenance job is already in progress, skip this call");
					if (!SettingsService.GetDatabaseTruncationConfigAsync().Result.Archive)
					{
						CancelArchive();
					}

					return;
				}

				started = true;
			}

			try
			{
				cancellationTokenSourceArchive = new CancellationTokenSource();

				var truncationSettings = await SettingsService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);

				// Cross-process guard: null means another instance holds the truncation process.
				// The await using releases the lock on every exit path, including the early
				// returns below.
				await using ISynchronizedProcess synchronizedProcess =
					await SynchronizedProcessesService.TryStartProcessAsync(TableTruncationSynchronizedProcessId, openQueryConnection: true).ConfigureAwait(false);

				if (synchronizedProcess == null)
				{
					Log.Debug("Logs table maintenance job is already started by different process, skip this call");
					return;
				}

				Log.Debug("Logs table maintenance job is started");

				var jobTrace = Stopwatch.StartNew();
				var timerTrace = Stopwatch.StartNew();

				// Forces Enabled to true, so the archive/truncate branch below runs on every pass
				// whatever the stored setting says.
				EnsureTruncationSettingsAreEnabled(truncationSettings);

				using (var telemetryTimer = TeleHub?.StartDatabaseTruncation())
				{
					string relativePathForArchive = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForArchive(LoggingServiceLogsTable.TableName);
					int dbTimeUnitConversion = GetDbTimeUnitConversion(truncationSettings.TimeUnit, truncationSettings.TimeValue);

					if (truncationSettings.Enabled)
					{
						// Example: Weeks with TimeValue 3 converts to 21, giving a 21-day
						// TimeSpan; a TimeValue of 0 or less passes null instead of an age.
						TimeSpan? timeToTruncate = truncationSettings.TimeValue > 0 ? new TimeSpan(dbTimeUnitConversion, 0, 0, 0) : null; // time is stored in days

						await ArchivalUtilities.TryArchiveSqlDataToCsvForSingleTablePartitionedAsync(
							LogDatabaseConstants.PartitionSyncLockId,
							synchronizedProcess.QueryDbConnection,
							truncationSettings.Archive,
							truncationSettings.SizeInGb,
							timeToTruncate,
							relativePathForArchive,
							LoggingServiceLogsTable,
							cancellationTokenSourceArchive.Token).ConfigureAwait(false);
					}

					// Days per unit, for example 7 for Weeks; the count of units is passed
					// separately as DeleteArchivesTimeValue.
					int deleteArchivesTimeUnitConversion = GetActualDaysFromTimeUnit(truncationSettings.DeleteArchivesTimeUnit);
					string deleteArchivesTimeUnit = truncationSettings.DeleteArchivesTimeUnit.ToString();
					if (!ArchivalUtilities.DeleteArchivedFiles(
						truncationSettings.DeleteArchives,
						deleteArchivesTimeUnitConversion,
						truncationSettings.DeleteArchivesTimeValue,
						deleteArchivesTimeUnit,
						relativePathForArchive))
					{
						Log.Error("Logs table maintenance Could not delete logs archived zip files");
					}
				}

				Log.Debug($"Logs table maintenance truncation done in {timerTrace.ElapsedMilliseconds} ms");

				// Hour is local time. From 01:00 onward each run checks the reindex flag, and any
				// run before 01:00 resets it.
				if (DateTimeOffset.Now.Hour >= HourOfDayToReIndex)
				{
					// Re index check
					if (!reIndexedToday)
					{
						var reindexingConfig = await SettingsService.GetDatabaseReindexingConfigAsync();
						timerTrace = Stopwatch.StartNew();
						Log.Debug("Logs table maintenance ReIndex started, with timeout of {reindexingRequestTimeoutSec}", reindexingConfig.ReindexingRequestTimeoutSec);

						// Unlike the truncation lock, this request passes wait: true; a null
						// result skips reindexing.
						await using (ISynchronizedProcess synchronizedProcessReIndect = await SynchronizedProcessesService.TryStartProcessAsync(
								"connect_bulkCopy_partition_lock_for_Logs",
								openQueryConnection: true,
								wait: true)
							.ConfigureAwait(false))
						{
							if (synchronizedProcessReIndect == null)
							{
								Log.Debug("Logs table maintenance ReIndex skipped, partition bulk copy lock is held");
								// Returning here leaves reIndexedToday false, so the next run
								// after 01:00 tries again; the finally block still clears started.
								return;
							}

							using var telemetryTimerReIndex = TeleHub?.StartDatabaseReIndex();
							await LogDatabaseService.ReIndexAsync(reindexingConfig);
						}

						reIndexedToday = true;
						Log.Debug($"Logs table maintenance ReIndex done in {timerTrace.ElapsedMilliseconds} ms");
					}
				}
				else
				{
					reIndexedToday = false;
				}

				Log.Information($"Logs table maintenance job is done in {jobTrace.ElapsedMilliseconds} ms");
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to successfully complete Logs table maintenance DatabaseMaintenanceJob");
				// Rethrown so Quartz sees the failure. The finally below still clears the flag;
				// without it every later trigger would be skipped as already in progress.
				throw;
			}
			finally
			{
				lock (progressLocker)
				{
					started = false;
				}
			}
		}

		public static void CancelArchive()
		{
			Log.Information("Stopping Archival");
			// Null-conditional because no run may have created a source yet; cancelling affects
			// only the archive call that received this token.
			cancellationTokenSourceArchive?.Cancel();
		}

		/// <summary>
		/// Returns the number of days in one unit for archive-file deletion: Days 1, Weeks 7,
		/// Months 30, and 0 for any other unit.
		/// </summary>
		private int GetActualDaysFromTimeUnit(TimeUnit timeUnit)
		{
			const int daysInWeek = 7;
			const int daysInMonth = 30;

			switch (timeUnit)
			{
				case TimeUnit.Days:
					return 1;
				case TimeUnit.Weeks:
					return daysInWeek;
				case TimeUnit.Months:
					return daysInMonth;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Converts the time value stored in DB table to days
		/// </summary>
		/// <param name="timeUnit">Unit of the stored time value</param>
		/// <param name="dbTimeValue">Time stored in DB table</param>
		/// <returns>Time in days</returns>
		private int GetDbTimeUnitConversion(TimeUnit timeUnit, int dbTimeValue)
		{
			const int daysInWeek = 7;
			const int daysInMonth = 30;

			int deletionTime = dbTimeValue;

			// Days and any other unit leave the value unchanged; for example, Months with 2 gives
			// 60.
			switch (timeUnit)
			{
				case TimeUnit.Weeks:
					deletionTime *= daysInWeek;
					break;
				case TimeUnit.Months:
					deletionTime *= daysInMonth;
					break;
			}

			return deletionTime;
		}

		private static void EnsureTruncationSettingsAreEnabled(LogDatabaseTruncationConfig config)
		{
			config.Enabled = true; // Always enforce enabling truncation settings from LS. Must have for archiving regardless of enabled/disabled truncation.
		}
	}
}
