using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Common.Definitions;

/// <summary>
/// Carries either an error code or an info code, never both from a constructor; the code that is
/// not passed keeps its default value.
/// </summary>
public class PACustomAlertMessage
{
    /// <summary>
    /// Regular constructor for the <see cref="PACustomAlertMessage"/> when an error has occurred.
    /// </summary>
    /// <param name="message">The actual message. This is appended to the message from <see cref="ConnectionStatusEvent"/>.</param>
    /// <param name="paErrorCode">The Error code.</param>
    public PACustomAlertMessage(string message, PAErrorCode paErrorCode, ConnectionStatusEvent connectionStatusEvent)
    {
        Message = message;
        ErrorCode = paErrorCode;
        ConnectionStatusEvent = connectionStatusEvent;
    }

    /// <summary>
    /// Regular constructor for the <see cref="PACustomAlertMessage"/> when an informational happened.
    /// </summary>
    /// <param name="message">The actual message. This is appended to the message from <see cref="ConnectionStatusEvent"/>.</param>
    /// <param name="paInfoCode">The information code.</param>
    public PACustomAlertMessage(string message, PAInfoCode paInfoCode, ConnectionStatusEvent connectionStatusEvent)
    {
        Message = message;
        InfoCode = paInfoCode;
        ConnectionStatusEvent = connectionStatusEvent;
    }

    /// <summary>
    /// The contructor used during deserialization.
    /// </summary>
    [JsonConstructor]
    [System.Text.Json.Serialization.JsonConstructor]
    public PACustomAlertMessage()
    {
    }

    /// <summary>
    /// The actual message. This is appended to the message from <see cref="ConnectionStatusEvent"/>.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Starts as an empty dictionary so callers can add entries without a null check, including
    /// after deserialization through the parameterless constructor.
    /// </summary>
    public Dictionary<string, object> AdditionalData { get; set; } = [];

    /// <summary>
    /// Will contain an <see cref="ErrorCode"/> if populated.
    /// </summary>
    public PAErrorCode ErrorCode { get; set; }

    /// <summary>
    /// Will contain an <see cref="InfoCode"/> if populated.
    /// </summary>
    public PAInfoCode InfoCode { get; set; }

    /// <summary>
    /// Will contain a <see cref="Common.Definitions.ConnectionStatusEvent"/> if populated.
    /// </summary>
    public ConnectionStatusEvent ConnectionStatusEvent { get; set; }
}
