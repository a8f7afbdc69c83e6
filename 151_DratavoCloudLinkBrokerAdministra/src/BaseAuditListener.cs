using System.Runtime.InteropServices;
using System.Security.Principal;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;



namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the base class for the audit listeners.
/// </summary>
internal abstract class BaseAuditListener : ICmdLetListener
{
    /// <summary>
    /// Console logger; the audit trail itself is written by the abstract Log overload.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    ///     The method to log an information in the audit trail.
    /// </summary>
    /// <param name="message">
    ///     The audit message.
    /// </param>
    /// <param name="userIdentity">
    ///     The identity of the user that performed the operation.
    /// </param>
    /// <param name="logEvent">
    ///     The log event identifier.
    /// </param>
    protected abstract void Log(string userIdentity, int logEvent, string message);

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseAuditListener" /> class.
    /// </summary>
    /// <param name="logger">
    ///     The logger.
    /// </param>
    protected BaseAuditListener([NotNull] ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    ///     The method called before the cmdlet has started.
    /// </summary>
    /// <param name="correlation">
    ///     The correlation as a string.
    /// </param>
    /// <param name="commandLine">
    ///     The command-line.
    /// </param>
    public void Starting(string correlation, string commandLine)
    {
        // Every audit entry is prefixed with the correlation, such as "[abc]
        // Get-CloudLinkBrokers", so the start and end entries of one run can be matched.
        string message = $"[{correlation}] {commandLine}";
        
        _logger.LogInformation(message);
        // Event 10201 marks a start; 10202 marks a non-failed completion and 10203 marks a failure
        // or exception.
        Log(logEvent: 10201, message);
    }

    /// <summary>
    ///     The method called after the cmdlet has been completed.
    /// </summary>
    /// <param name="correlation">
    ///     The correlation as a string.
    /// </param>
    public void Completed(string correlation, Result result)
    {
        string message = $"[{correlation}] {result}";
                
        _logger.LogInformation(message);

        // Cancelled counts as a non-failure here and is logged as 10202.
        Log(logEvent: result == Result.Failed ? 10203 : 10202, message);
    }

    /// <summary>
    ///     The method called when an exception has been thrown during the cmdlet.
    /// </summary>
    /// <param name="correlation">
    ///     The correlation as a string.
    /// </param>
    /// <param name="exception">
    ///     The exception instance.
    /// </param>
    public void Error(string correlation, Exception exception)
    {
        string message = $"[{correlation}] {exception.GetDetailedDescription()}";
                
        _logger.LogError(message);

        Log(logEvent: 10203, message);
    }

    /// <summary>
    ///     The method to log an information in the audit trail.
    /// </summary>
    /// <param name="logEvent">
    ///     The event identifier.
    /// </param>
    /// <param name="message">
    ///     The message.
    /// </param>
    private void Log(int logEvent, string message)
    {
        string userIdentity = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? $"{NetworkingUtils.GetFqdn()}{Path.DirectorySeparatorChar}{WindowsIdentity.GetCurrent().Name}"
            : $"{NetworkingUtils.GetFqdn()}{Path.DirectorySeparatorChar}{Environment.UserName}";

        Log(userIdentity, logEvent, message);
    }
}
