/*
 * Request error for an unsubscribed feature; the message is "You are not subscribed to " plus the
 * name, and the status defaults to NOT_SUBSCRIBED.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.request
{
    public class NotSubscribedException : RequestException
    {
        public NotSubscribedException(string featureName, XTSStatus status = XTSStatus.NOT_SUBSCRIBED) : base("You are not subscribed to " + featureName, status)
        {

        }
    }
}
