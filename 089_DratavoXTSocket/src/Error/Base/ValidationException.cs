/*
 * XTSException subtype whose status defaults to ERR_VALIDATION unless the caller supplies another
 * XTSStatus.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Base
{
    public class ValidationException : XTSException
    {
        public ValidationException(string message, XTSStatus status = XTSStatus.ERR_VALIDATION) : base(message, status)
        {
        }
    }
}
