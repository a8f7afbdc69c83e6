/*
 * Schema error subtype whose status defaults to SCHEMA_BUILD; the message passes through
 * unchanged.
 */
using Dratavo.XTSocket.Error.@base;

namespace Dratavo.XTSocket.Error.schema;

public class SchemaBuildException : SchemaException
{
    public SchemaBuildException(string msg, XTSStatus status = XTSStatus.SCHEMA_BUILD) : base(msg, status)
    {
    }
}
