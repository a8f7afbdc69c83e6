/*
 * Base exception for invalid responses; the caller's message is passed through and the status
 * defaults to RESPONSE_INVALID.
 */
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Base;

namespace Dratavo.XTSocket.Error.Validation
{
    public class ResponseException : ValidationException
    {
        public ResponseException(string message, XTSStatus status = XTSStatus.RESPONSE_INVALID) : base(message, status)
        {

        }
    }
}
