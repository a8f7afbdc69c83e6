namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Codes sent with the responses of the server and the protocol stacks. Declared from the members
/// its callers name; the value is the one the IoT version of this enum gives the same member.
/// </summary>
public enum ErrorCodes : uint
{
    /// <summary>
    /// The response could not be processed.
    /// </summary>
    GeneralResponseProcessingError = 26U,
}
