using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Models;
using System.Collections.Concurrent;

namespace Dratavo.Connect.LoggingService.Syslog
{
    /// <summary>
    /// The placeholder counts and MessageTemplateMinSize are valid only after the template has been
    /// preprocessed; call ReloadSyslogConfig after the stored config changes to refresh both the
    /// cache and the counts.
    /// </summary>
    public interface ISyslogConfigService
    {
        /// <summary>
        /// Returns whether Syslog is enabled or not.
        /// </summary>
        bool IsSyslogEnabled { get; }
        /// <summary>
        /// Placeholders in the SyslogConfig.MessageTemplate that are provided by the log entry:
        /// - the key is the placeholder name,
        /// - the value is the the number of occurrences in the current message template.
        /// </summary>
        ConcurrentDictionary<string, int> MessagePlaceholders { get; }

        /// <summary>
        /// Functions that retrieve the log entry message placeholder's value.
        /// </summary>
        Dictionary<string, Func<ILogEntry, string>> MessagePlaceholderResolvers { get; }

        /// <summary>
        /// Length of the message template without its known placeholders.
        /// </summary>
        int MessageTemplateMinSize { get; }

        /// <summary>
        ///     Gets the current Syslog configuration from cache, if it's not initialized fetches from Database.
        /// </summary>
        /// <returns>The Syslog configuration.</returns>
        SyslogConfig? GetSyslogConfig();

        /// <summary>
        /// Updates the current cached value of the Syslog config.
        /// </summary>
        void ReloadSyslogConfig();
    }
}
