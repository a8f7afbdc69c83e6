/*
 * Schema build error that lists duplicated names joined by commas without spaces, so ["a","b"]
 * gives "duplicate elements in schema: a,b", and an empty list leaves nothing after the colon.
 */
using System.Collections.Generic;

namespace Dratavo.XTSocket.Error.schema.build;

public class DuplicateElementException : SchemaBuildException
{
    public DuplicateElementException(List<string> duplicateElements,
        XTSStatus status = XTSStatus.DUPLICATE_ELEMENT) : base($"duplicate elements in schema: {string.Join(",", duplicateElements)}", status)
    {
    }
}
