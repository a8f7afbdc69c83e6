/*
 * Contract for reading the log database truncation and reindexing configurations and for storing
 * the truncation configuration; reindexing has no setter here.
 */
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Api.Services
{
    public interface ISettingsService
    {
        Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
        Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync();
        Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
    }
}
