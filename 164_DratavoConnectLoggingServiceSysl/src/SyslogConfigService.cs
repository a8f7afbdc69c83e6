using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.RegularExpressions;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Models;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.LoggingService.Syslog;

/// <summary>
///     Syslog configuration service to handle syslog configuration in cache.
/// </summary>
public class SyslogConfigService : ISyslogConfigService
{
    private SyslogConfig? currentCacheConfig;
    /// <summary>
    /// Stands in for missing fields so that a placeholder never renders as an empty string.
    /// </summary>
    private const string EmptyPlaceholder = "-";

    /// <summary>
    ///     Placeholders in the SyslogConfig.MessageTemplate that are provided by the log entry:
    ///     - the key is the placeholder name,
    ///     - the value is the the number of occurrences in the current message template.
    /// </summary>
    public ConcurrentDictionary<string, int> MessagePlaceholders { get; } = new ConcurrentDictionary<string, int>()
    {
        ["%DateTime%"] = 0,
        ["%Message%"] = 0,
        ["%LogCategory%"] = 0,
        ["%LogSeverity%"] = 0,
        ["%Event%"] = 0,
        ["%ComponentId%"] = 0,
        ["%DeviceId%"] = 0,
        ["%DeviceTypeId%"] = 0,
        ["%ProtocolId%"] = 0,
        ["%ProtocolInstanceId%"] = 0,
        ["%Username%"] = 0,
    };

    /// <summary>
    ///     Functions that retrieve the log entry message placeholder's value.
    /// </summary>
    public Dictionary<string, Func<ILogEntry, string>> MessagePlaceholderResolvers { get; } = new Dictionary<string, Func<ILogEntry, string>>
    {
        {"%DateTime%", static entry => entry.TimeStamp.ToString("s") },
        {"%Message%", static entry => entry.Message ?? EmptyPlaceholder },
        {"%LogCategory%", static entry => entry.Domain ?? EmptyPlaceholder },
        {"%LogSeverity%", static entry => entry.Level ?? EmptyPlaceholder },
        {"%Event%", static entry => entry.MessageId ?? EmptyPlaceholder },
        {"%ComponentId%", static entry => entry.ComponentId ?? EmptyPlaceholder },
        {"%DeviceId%", static entry => entry.DeviceId ?? EmptyPlaceholder },
        {"%DeviceTypeId%", static entry => entry.DeviceTypeId ?? EmptyPlaceholder },
        {"%ProtocolId%", static entry => entry.ProtocolId ?? EmptyPlaceholder },
        {"%ProtocolInstanceId%", static entry => entry.ProtocolInstanceId ?? EmptyPlaceholder },
        {"%Username%", static entry => entry.UserName ?? EmptyPlaceholder },
    };

    /// <summary>
    ///     Length of the message template without its known placeholders.
    /// </summary>
    public int MessageTemplateMinSize { get; private set; }

    /// <param name="logDatabaseService">The database service instance for syslog config retrieval.</param>
    public SyslogConfigService(ILogDatabaseService logDatabaseService)
    {
        // The cached config is loaded once at construction, and the placeholder counts are derived
        // from it.
        LogDatabaseService = logDatabaseService;

        GetSyslogConfig();
        PreprocessMessageTemplate();
    }

    private ILogDatabaseService LogDatabaseService { get; }

    /// <summary>
    ///     Returns whether Syslog is enabled or not.
    /// </summary>
    public bool IsSyslogEnabled => currentCacheConfig?.Enabled == true;

    /// <summary>
    ///     If the config isn't initialized, initializes and returns the current cached value.
    /// </summary>
    /// <returns>Current cached value of the Syslog config.</returns>
    public SyslogConfig? GetSyslogConfig()
    {
        // A null result from the database is not cached, so each call retries until a config
        // exists.
        currentCacheConfig ??= LogDatabaseService.GetSyslogConfig();

        return currentCacheConfig;
    }

    /// <summary>
    ///     Updates the current cached value of the Syslog config.
    /// </summary>
    public void ReloadSyslogConfig()
    {
        currentCacheConfig = LogDatabaseService.GetSyslogConfig();
        PreprocessMessageTemplate();
    }

    /// <summary>
    ///     Extracts from the message template the number and type of required placeholders.
    /// </summary>
    private void PreprocessMessageTemplate()
    {
        // When syslog is disabled or the template is empty, the previous counts and minimum size
        // stay as they were.
        if (currentCacheConfig == null || !currentCacheConfig.Enabled ||
            string.IsNullOrWhiteSpace(currentCacheConfig.MessageTemplate))
        {
            return;
        }

        foreach (string key in MessagePlaceholders.Keys)
        {
            // Counts are reset before rescanning so that placeholders removed from the new
            // template drop back to 0.
            MessagePlaceholders.AddOrUpdate(key, 0, (k, v) => 0);
        }

        MessageTemplateMinSize = currentCacheConfig.MessageTemplate.Length;

        // Only %word% tokens matching a known key are counted; unknown tokens stay as literal text
        // and count toward the minimum size.
        var regex = new Regex("%\\w+%", RegexOptions.None, RegexMatchTimeout.Default);
        foreach (Match match in regex.Matches(currentCacheConfig.MessageTemplate))
        {
            if (MessagePlaceholders.ContainsKey(match.Value))
            {
                MessagePlaceholders.AddOrUpdate(match.Value, 0, (k, v) => v + 1);
                MessageTemplateMinSize -= match.Value.Length;
            }
        }
    }
}
