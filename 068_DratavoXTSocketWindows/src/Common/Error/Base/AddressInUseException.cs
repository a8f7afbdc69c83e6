namespace Dratavo.XTSocket.Common.Error.Base;

/// <summary>
/// Thrown when another process already serves the program id a socket binding asks for.
/// </summary>
public class AddressInUseException : XTSException
{
    public AddressInUseException(string programId, XTSStatus status = XTSStatus.RPC_ListenError)
        : base($"The program ID {programId} is already in use", status)
    {
    }
}
