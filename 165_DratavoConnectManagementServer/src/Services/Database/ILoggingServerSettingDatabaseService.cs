using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="SyslogConfig"/>.
/// </summary>
public interface ILoggingServerSettingDatabaseService
{
    /// <summary>
    /// Takes no context, so persistence is handled inside the service.
    /// </summary>
    Task SetSyslogConfigAsync(SyslogConfig config);
    Task<SyslogConfig> GetSyslogConfigAsync();
}
