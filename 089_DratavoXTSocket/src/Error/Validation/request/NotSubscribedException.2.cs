/*
 * Request error telling the caller they are not subscribed to the named feature.
 */
namespace Dratavo.XTSocket.Error.validation.request;

public class NotSubscribedException : RequestException
{
    public NotSubscribedException(string featureName, XTSStatus status = XTSStatus.NOT_SUBSCRIBED) : base($"You are not subscribed to {featureName}", status)
    { }
}
