/*
 * Contract for adding a table of headers and data rows to a PDF, then saving it to a file or
 * returning it as a stream.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Pdf
{
    public interface IPdfBuilder
    {
        void CreateTable(string[] headers, IEnumerable<string[]> data);
        void SavePdfToFile(string filename);
        Stream SavePdfToStream();
    }
}
