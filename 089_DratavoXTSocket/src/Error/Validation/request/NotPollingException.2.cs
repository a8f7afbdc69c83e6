/*
 * Request error saying the named feature does not support polling.
 */
namespace Dratavo.XTSocket.Error.validation.request;

public class NotPollingException : RequestException
{
    public NotPollingException(string featureName, XTSStatus status = XTSStatus.NOT_POLLING) : base($"{featureName} is not a polling feature", status)
    { }
}
