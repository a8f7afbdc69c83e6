/*
 * Contract for saving and reading the log level as a string, with an optional cache flag on reads.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Api.Services
{
    public interface ILogLevelsService
    {
        Task SaveLogLevelSettingAsync(string level);
        Task<string> GetLogLevelSettingAsync(bool useCache = true);
        void StartLogLevelInDbListener();
    }
}
