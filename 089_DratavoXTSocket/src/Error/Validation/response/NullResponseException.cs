/*
 * Response error for a null response; the caller's message is passed through and the status
 * defaults to NULL_RESPONSE.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.response
{
    public class NullResponseException : ResponseException
    {
        public NullResponseException(string message, XTSStatus status = XTSStatus.NULL_RESPONSE) : base(message, status)
        {

        }
    }
}
