/*
 * Request error built from a feature name, with the message "input for feature <name> is invalid"
 * and status INVALID_ARGUMENTS by default.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.request
{
    public class InvalidArgumentsException : RequestException
    {
        public InvalidArgumentsException(string featureName, XTSStatus status = XTSStatus.INVALID_ARGUMENTS) : base($"input for feature {featureName} is invalid", status)
        {

        }
    }
}
