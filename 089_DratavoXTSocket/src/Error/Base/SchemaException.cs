/*
 * XTSException subtype whose status defaults to ERR_SCHEMA; callers may pass another status.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Base
{
    public class SchemaException : XTSException
    {
        public SchemaException(string message, XTSStatus status = XTSStatus.ERR_SCHEMA) : base(message, status)
        {
        }
    }
}
