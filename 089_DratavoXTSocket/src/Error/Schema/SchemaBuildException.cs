using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Base;

namespace Dratavo.XTSocket.Error.Schema
{
    /// <summary>
    /// Exception that is thrown when the XTS.schema file is wrongly structured.
    /// </summary>
    public class SchemaBuildException : SchemaException
    {
        /// <summary>
        /// The status defaults to SCHEMA_BUILD; the caller supplies the message.
        /// </summary>
        public SchemaBuildException(string message, XTSStatus status = XTSStatus.SCHEMA_BUILD) : base(message, status)
        {

        }
    }
}
