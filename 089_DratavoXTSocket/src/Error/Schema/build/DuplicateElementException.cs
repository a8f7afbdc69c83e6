/*
 * Schema-build error that lists the duplicated element names and defaults to
 * ERR_SCHEMA_DUPLICATE_ELEMENT.
 */
using System.Collections.Generic;
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Schema.build
{
    public class DuplicateElementException : SchemaBuildException
    {
        /// <summary>
        /// Names are comma-joined without spaces: ["a","b"] gives "duplicate elements in schema:
        /// a,b".
        /// </summary>
        public DuplicateElementException(List<string> duplicateElements,
            XTSStatus status = XTSStatus.ERR_SCHEMA_DUPLICATE_ELEMENT) : base("duplicate elements in schema: " + string.Join(",", duplicateElements), status)
        {
        }
    }
}
