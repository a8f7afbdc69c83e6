/*
 * Reads and writes the log database maintenance settings through the database service. Reads fall
 * back to defaults when the database returns null. Saving a truncation config with archiving
 * turned off also cancels any archive run of the maintenance job.
 */
using System.Threading.Tasks;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.LoggingService.Api.Jobs;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.LoggingService.Api.Services
{
    public class SettingsService : ISettingsService
    {
        private ILogDatabaseService databaseService { get; }

        /// <summary>
        /// Used when no config is stored: enabled, archiving on, time limit of 3 months, size of
        /// 1.0 GB, and archive deletion on after 6 months. The same instance is returned on every
        /// call, so a caller that changes it changes the defaults for later calls.
        /// </summary>
        private static readonly LogDatabaseTruncationConfig DefaultLogDatabaseTruncationConfig = new LogDatabaseTruncationConfig
        {
            Enabled = true,
            Archive = true,
            TimeUnit = TimeUnit.Months,
            TimeValue = 3,
            SizeInGb = 1.0,
            DeleteArchives = true,
            DeleteArchivesTimeUnit = TimeUnit.Months,
            DeleteArchivesTimeValue = 6
        };

        public SettingsService(ILogDatabaseService databaseService)
        {
            this.databaseService = databaseService;
        }

        public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
        {
            return await databaseService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false) 
                ?? DefaultLogDatabaseTruncationConfig;
        }

        public async Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync()
        {
            // Unlike the truncation default, a new default object is built on every call.
            return await databaseService.GetDatabaseReindexingConfigAsync().ConfigureAwait(false) 
                ?? new DatabaseReindexingConfig();
        }

        public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            await databaseService.SetDatabaseTruncationConfigAsync(config).ConfigureAwait(false);

            // Cancellation happens only after the save succeeds, because an exception from the
            // save skips this step.
            if (!config.Archive)
            {
                DatabaseMaintenanceJob.CancelArchive();
            }
        }
    }
}
