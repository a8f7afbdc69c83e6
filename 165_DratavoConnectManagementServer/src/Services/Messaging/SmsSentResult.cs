using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary> The message returned from Transaction engine after processed SMS messages. </summary>
/// <param name="smsSentStatus">The status returned by the process.</param>
/// <param name="emailAlertRequired">Gets a value indicating whether an email alert is required.</param>
/// <param name="description">The description of the status.</param>
/// <param name="exception">An occurred error handled by transaction engine.</param>
public class SmsSentResult(SMSSentStatus smsSentStatus, bool emailAlertRequired, string description = null, Exception? exception = null) : IActionContextBagItem
{
    /// <summary> Gets the status returned by the process. </summary>
    public SMSSentStatus SmsSentStatus { get; } = smsSentStatus;
    /// <summary> Gets a value indicating whether an email alert is required. </summary>
    public bool EmailAlertRequired { get; } = emailAlertRequired;
    /// <summary> Gets the description of the status. </summary>
    public string Description { get; } = description;
    /// <summary> Gets an occurred error handled by transaction engine. </summary>
    public Exception? Exception { get; } = exception;
}
