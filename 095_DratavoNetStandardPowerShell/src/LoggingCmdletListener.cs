/*
 * Writes each cmdlet event to one logger, prefixing every message with the run's correlation
 * identifier in brackets so the lines of a single run can be matched.
 */
using System;
using Microsoft.Extensions.Logging;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Cmdlet listener logging events.
    /// </summary>
    public sealed class LoggingCmdletListener : ICmdLetListener
    {
        /// <summary>The logger.</summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">The module logger.</param>
        public LoggingCmdletListener(ILogger logger)
        {
            // A null logger fails here, at construction, rather than on the first event.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public void Starting(string correlation, string commandLine)
        {
            _logger.LogInformation($"[{correlation}] {commandLine}");
        }

        /// <inheritdoc />
        public void Completed(string correlation, Result result)
        {
            _logger.LogInformation($"[{correlation}] {result}");
        }

        /// <inheritdoc />
        public void Error(string correlation, Exception exception)
        {
            // Logs the exception's full ToString text, type and stack trace included, at error
            // level.
            _logger.LogError($"[{correlation}] {exception}");
        }
    }
}
