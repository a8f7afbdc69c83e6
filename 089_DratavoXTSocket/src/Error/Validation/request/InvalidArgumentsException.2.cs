/*
 * Request error raised when a feature's input is invalid; the message names the feature.
 */
namespace Dratavo.XTSocket.Error.validation.request;

public class InvalidArgumentsException : RequestException
{
    public InvalidArgumentsException(string featureName, XTSStatus status = XTSStatus.INVALID_ARGUMENT)
        : base($"input for feature {featureName} is invalid", status)
    { }
}
