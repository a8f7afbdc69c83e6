/*
 * Request error for a name that is not a feature, with the message "<name> is not a feature" and
 * status INVALID_FEATURE by default.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.request
{
    public class InvalidFeatureException : RequestException
    {

        public InvalidFeatureException(string featureName, XTSStatus status = XTSStatus.INVALID_FEATURE) : base($"{featureName} is not a feature", status)
        {

        }
    }
}
