/*
 * Reads and writes the log database truncation settings and only reads the reindexing settings,
 * since reindexing has no setter here.
 */
using System.Threading.Tasks;

using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.LoggingService.Api.Services;

public interface ISettingsService
{
    Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync();
    Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync();
    Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config);
}
