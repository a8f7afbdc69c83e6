/*
 * Response error for a missing key; the caller's message is passed through and the status defaults
 * to KEY_NOT_FOUND.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Validation.response
{
    public class KeyNotFoundException : ResponseException
    {
        public KeyNotFoundException(string message, XTSStatus status = XTSStatus.KEY_NOT_FOUND) : base(message, status)
        {

        }
    }
}
