/*
 * Base exception for invalid incoming requests; the caller passes the message and the status
 * defaults to XTS_INVALID_REQUEST.
 */
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Base;

namespace Dratavo.XTSocket.Error.Validation
{
    public class RequestException : ValidationException
    {
        public RequestException(string message, XTSStatus status = XTSStatus.XTS_INVALID_REQUEST) : base(message, status)
        { 

        }
    }
}
