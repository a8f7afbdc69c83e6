/*
 * Reads and writes database maintenance settings through the log database service, and substitutes
 * defaults when nothing is stored.
 */
using System.Threading.Tasks;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.LoggingService.Api.Jobs;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.LoggingService.Api.Services;

public class SettingsService(ILogDatabaseService databaseService) : ISettingsService
{
    /// <summary>
    /// Shared default with truncation and archiving enabled, 3 days, 1 GB and archive deletion
    /// after 6 days; every null read returns this same instance.
    /// </summary>
    private static readonly LogDatabaseTruncationConfig DefaultLogDatabaseTruncationConfig = new LogDatabaseTruncationConfig()
    {
        Enabled = true,
        Archive = true,
        TimeUnit = TimeUnit.Days,
        TimeValue = 3,
        SizeInGb = 1,
        DeleteArchives = true,
        DeleteArchivesTimeUnit = TimeUnit.Days,
        DeleteArchivesTimeValue = 6
    };

    private ILogDatabaseService databaseService { get; } = databaseService;

    public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
    {
        return await databaseService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false) ?? DefaultLogDatabaseTruncationConfig;
    }

    public async Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync()
    {
        // A fresh default object is built on each call.
        return await databaseService.GetDatabaseReindexingConfigAsync()
            .ConfigureAwait(false) ?? new DatabaseReindexingConfig();
    }

    public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
    {
        await databaseService.SetDatabaseTruncationConfigAsync(config).ConfigureAwait(false);
        // The config is saved first, then any running archive is cancelled when archiving is off,
        // so a failed save leaves archiving untouched.
        if (!config.Archive)
        {
            DatabaseMaintenanceJob.CancelArchive();
        }
    }
}
