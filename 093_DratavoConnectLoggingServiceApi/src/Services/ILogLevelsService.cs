/*
 * Saves and reads the log level setting, optionally from a cache, and starts a listener on the
 * database.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.LoggingService.Api.Services;

public interface ILogLevelsService
{
    Task SaveLogLevelSettingAsync(string level);

    Task<string> GetLogLevelSettingAsync(bool useCache = true);

    void StartLogLevelInDbListener();
}
