using System;
using Microsoft.Extensions.Logging;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Cmdlet listener logging events to the module logger and the audit logger.
    /// </summary>
    public sealed class AuditCmdletListener : ICmdLetListener
    { /// <summary>The logger.</summary>
        /// <summary>
        /// Receives the start, completion and error lines; the audit logger receives only start and
        /// completion.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>The audit logger.</summary>
        private readonly ILogger _auditLogger;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">The module logger.</param>
        /// <param name="auditLogger">The audit logger.</param>
        public AuditCmdletListener(ILogger logger, ILogger auditLogger)
        {
            // Both loggers are required, so every event method can log without null checks.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _auditLogger = auditLogger ?? throw new ArgumentNullException(nameof(auditLogger));
        }

        /// <inheritdoc />
        public void Starting(string correlation, string commandLine)
        {
            // The same bracketed correlation id prefixes both loggers' lines, letting an audit
            // entry be matched to the full log.
            _logger.LogInformation($"[{correlation}] {commandLine}");
            _auditLogger.LogInformation($"[{correlation}] {commandLine}");
        }

        /// <inheritdoc />
        public void Completed(string correlation, Result result)
        {
            _logger.LogInformation($"[{correlation}] {result}");
            _auditLogger.LogInformation($"[{correlation}] {result}");
        }

        /// <inheritdoc />
        public void Error(string correlation, Exception exception)
        {
            // Errors, including the full exception text with stack trace, go to the module logger
            // only, so the audit log holds just the command line and the result.
            _logger.LogError($"[{correlation}] {exception}");
        }
    }
}
