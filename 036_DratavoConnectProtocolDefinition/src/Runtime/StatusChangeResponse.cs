namespace Dratavo.Connect.ProtocolDefinitions.Models.Runtime;

/// <summary>
/// Class representing content of StatusChangeResponse received from the DRATAVO IoT server 
/// after publishing a StatusChangeMessage from the device runtime.
/// </summary>
public class StatusChangeResponse
{
    /// <summary>
    /// A response indicating if the message was received and processed successfuly,
    /// can be used for retry purposes by the device runtime.
    /// </summary>
    public Response Response { get; set; }
}
