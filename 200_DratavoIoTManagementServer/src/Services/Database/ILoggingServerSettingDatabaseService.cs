using System.Threading.Tasks;

using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Stores the syslog forwarding configuration. It takes no database context, unlike most
    /// services here, so the implementation obtains its own.
    /// </summary>
    public interface ILoggingServerSettingDatabaseService
    {
        /// <summary>
        /// Sets <see cref="SyslogConfig"/> configuration.
        /// </summary>
        /// <param name="config">configuration to set</param>
        Task SetSyslogConfigAsync(SyslogConfig config);

        /// <summary>
        /// Gets <see cref="SyslogConfig"/> configuration.
        /// </summary>
        Task<SyslogConfig> GetSyslogConfigAsync();
    }
}
