/*
 * Base schema error that passes the message through, with status defaulting to SCHEMA.
 */
namespace Dratavo.XTSocket.Error.@base;

public class SchemaException : XTSException
{
    public SchemaException(string msg, XTSStatus status = XTSStatus.SCHEMA) : base(msg, status)
    {
    }
}
