using JetBrains.Annotations;
using Microsoft.Extensions.Logging;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the logger audit listener.
/// </summary>
internal sealed class LoggerAuditListener : BaseAuditListener
{
    private readonly ILogger _auditLogger;
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="LoggerAuditListener" /> class.
    /// </summary>
    /// <param name="auditLogger">
    ///     The audit logger.
    /// </param>
    /// <param name="logger">
    ///     The logger.
    /// </param>
    public LoggerAuditListener(
        [NotNull] ILogger auditLogger,
        [NotNull] ILogger logger
    ) : base(logger)
    {
        _auditLogger = auditLogger ?? throw new ArgumentNullException(nameof(auditLogger));
    }

    /// <inheritdoc />
    protected sealed override void Log(string userIdentity, int logEvent, string message)
    {
        _auditLogger.LogInformation($"({userIdentity}) [{logEvent}] {message}");
    }
}
