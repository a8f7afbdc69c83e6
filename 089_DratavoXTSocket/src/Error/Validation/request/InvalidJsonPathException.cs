/*
 * Request error for a bad JSON path; the message quotes the path in single quotes and the status
 * defaults to INVALID_JSON_PATH.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.request
{
    public class InvalidJsonPathException : RequestException
    {
        public InvalidJsonPathException(string jsonPath, XTSStatus status = XTSStatus.INVALID_JSON_PATH) : base($"Json path '{jsonPath}' is invalid", status)
        {

        }
    }
}
