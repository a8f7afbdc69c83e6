/*
 * Builds CSV text from a header row and data rows, quoting every field and separating rows with a
 * line feed.
 */
using System.Collections.Generic;
using System.Text;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration
{
    internal static class CSVBuilder
    {
        public static string Build(string[] headers, IEnumerable<string[]> data)
        {
            var builder = new StringBuilder();
            // The text starts with a byte order mark, which identifies it as Unicode to readers
            // that look for one.
            builder.Append('\uFEFF');
            for (var i = 0; i < headers.Length; i++)
            {
                var escapedCsvString = Escape(headers[i]);
                builder.Append(escapedCsvString);

                if (i < headers.Length - 1)
                {
                    builder.Append(",");
                }
            }

            // Each data row begins with a newline, so the text has no trailing newline, and a
            // row's field count is not checked against the headers.
            foreach (var dataRow in data)
            {
                builder.Append("\n");
                for (var i = 0; i < dataRow.Length; i++)
                {
                    var escapedCsvString = Escape(dataRow[i]);
                    builder.Append(escapedCsvString);

                    if (i < dataRow.Length - 1)
                    {
                        builder.Append(",");
                    }
                }
            }

            return builder.ToString();
        }

        private static string Escape(string toEscape)
        {
            var escaped = toEscape ?? "";

            //https://tools.ietf.org/html/rfc4180
            escaped = escaped.Replace("\"", "\"\"");
            // A null field becomes an empty quoted field; for example, a"b becomes "a""b".
            escaped = "\"" + escaped + "\"";

            return escaped;
        }
    }
}
