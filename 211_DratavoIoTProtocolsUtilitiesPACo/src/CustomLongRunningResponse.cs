namespace Dratavo.IoT.Protocols.Utilities.PACommon;

/// <summary>
/// Class used for communication with the CORE
/// </summary>
public class CustomLongRunningResponse
{
    // Used for correlate response with the EventMessage
    public string EventMessageId { get; set; }

    // Used for correlate response with the AlertMessage
    public string AlertResultMessageId { get; set; }

    // Used to identify the event for core
    public string SuccessId { get; set; }

    // Used to identify the event for core
    public string FailureId { get; set; }
}
