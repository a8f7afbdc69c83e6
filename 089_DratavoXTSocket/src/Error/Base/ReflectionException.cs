/*
 * XTSException subtype whose status defaults to ERR_REFLECTION unless the caller passes another
 * XTSStatus.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Base
{
    public class ReflectionException : XTSException
    {
        public ReflectionException(string message, XTSStatus status = XTSStatus.ERR_REFLECTION) : base(message, status)
        {
        }
    }
}
