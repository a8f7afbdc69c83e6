using System.Collections.Concurrent;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.LoggingService.Syslog;

/// <summary>
/// Service for working with syslog configuration.
/// </summary>
public interface ISyslogConfigService
{
    /// <summary>
    /// Gets a value indicating whether syslog is enabled.
    /// </summary>
    bool IsSyslogEnabled { get; }

    /// <summary>
    /// Gets the placeholder mappings for the syslog message.
    /// </summary>
    public ConcurrentDictionary<string, int> MessagePlaceholders { get; }

    /// <summary>
    /// Gets the placeholder resolvers for the syslog message.
    /// </summary>
    Dictionary<string, Func<ILogEntry, string>> MessagePlaceholderResolvers { get; }

    /// <summary>
    /// Gets the minimum size of the syslog message template.
    /// </summary>
    int MessageTemplateMinSize { get; }

    /// <summary>
    /// Gets the syslog configuration.
    /// </summary>
    /// <returns>An instance of <see cref="SyslogConfig"/>.</returns>
    SyslogConfig GetSyslogConfig();

    /// <summary>
    /// Reloads the syslog configuration.
    /// </summary>
    void ReloadSyslogConfig();
}
