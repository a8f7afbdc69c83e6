/*
 * Request error saying the named feature is not a polling feature; the status is NOT_POLLING
 * unless another is given.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.request
{
    public class NotPollingException : RequestException
    {
        public NotPollingException(string featureName, XTSStatus status = XTSStatus.NOT_POLLING) : base($"{featureName} is not a polling feature", status)
        {

        }
    }
}
