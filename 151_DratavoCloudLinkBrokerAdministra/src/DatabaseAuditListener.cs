using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;



namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the database audit listener.
/// </summary>
internal sealed class DatabaseAuditListener : BaseAuditListener
{
    private readonly IEntityCollection<InstallLog> _installLog;
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="DatabaseAuditListener" /> class.
    /// </summary>
    /// <param name="installLog">
    ///     The column collection for the <see cref="InstallLog" /> entity.
    /// </param>
     /// <param name="logger">
    ///   The logger.
    /// </param>
    public DatabaseAuditListener(
        [NotNull] IEntityCollection<InstallLog> installLog,
        ILogger logger
    ) : base(logger)
    {
        _installLog = installLog ?? throw new ArgumentNullException(nameof(installLog));
    }

    /// <inheritdoc />
    protected sealed override void Log(string userIdentity, int logEvent, string message)
    {
        // Writes one install-log row per audit event; the 0 and 5 are passed as they stand.
        _installLog.Create(new(logEvent, 0, 5, message, userIdentity));
    }
}
