/*
 * Produces CSV text in which every field is wrapped in double quotes, with embedded quotes
 * doubled. A field whose first or second character is one of the listed trigger characters also
 * gets an apostrophe prefix. Build writes a byte order mark, a header line and then the data rows.
 * AppendCSVStrings writes rows only, each preceded by "\n", so its output can follow an earlier
 * Build result. The StreamWriter overload writes one row and ends it with the writer's line
 * terminator.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Dratavo.Connect.Common
{
    public static class CSVBuilder
    {
        /// <summary>
        /// A field gets an apostrophe prefix when its first or second character is in this set. For
        /// example, "-5" becomes "'-5" and "a=b" is left unchanged.
        /// </summary>
        static readonly char[] INVALID_CHARACTERS = { '=', '+', '-', '@', '\t', '\r' };

        public static string Build(string[] headers, System.Collections.Generic.IEnumerable<string[]> data)
        {
            var csv = new StringBuilder();
            csv.Append('\uFEFF');//UTF8 const code for enforcing encoding when loading the csv file.
            for (var i = 0; i < headers.Length; i++)
            {
                var header = EscapeAndSanatize(headers[i]);
                csv.Append(header);
                if (i < headers.Length - 1)
                {
                    csv.Append(",");
                }
            }

            foreach (var row in data)
            {
                // The separator comes before each row, not after it, so the text has no trailing
                // newline and uses "\n" rather than "\r\n".
                csv.Append("\n");
                GenerateCSVString(csv, row);
            }

            return csv.ToString();
        }
        private static string EscapeAndSanatize(string toEscapeAndSanatize)
        {
            // A null or empty field becomes a pair of quote characters. With null, the
            // null-conditional call yields null, and concatenation treats it as empty.
            if (string.IsNullOrEmpty(toEscapeAndSanatize))
            {
                return "\"" + toEscapeAndSanatize?.Replace("\"", "\"\"") + "\"";
            }

            var toEscapeAndSanatizeString = toEscapeAndSanatize ?? "";

            // With an empty string ruled out, index 0 is always present. The length check guards
            // index 1 for one-character fields.
            var containsInvalidCharacters = INVALID_CHARACTERS.Contains(toEscapeAndSanatizeString[0]) ||
                                            toEscapeAndSanatizeString.Length > 1 &&
                                            INVALID_CHARACTERS.Contains(toEscapeAndSanatizeString[1]);
            if (containsInvalidCharacters)
            {
                toEscapeAndSanatizeString = "'" + toEscapeAndSanatizeString;
            }

            return "\"" + toEscapeAndSanatizeString.Replace("\"", "\"\"") + "\"";
        }

        public static void GenerateCSVString(StringBuilder csv, string[] row)
        {
            for (var i = 0; i < row.Length; i++)
            {
                var data = EscapeAndSanatize(row[i]);
                csv.Append(data);
                if (i < row.Length - 1)
                {
                    csv.Append(",");
                }
            }
        }

        /// <summary>
        /// Unlike the StringBuilder overload, the line break here follows the row, using the
        /// writer's NewLine setting.
        /// </summary>
        public static void GenerateCSVString(StreamWriter writer, string[] row)
        {
            for (var i = 0; i < row.Length; i++)
            {
                var data = EscapeAndSanatize(row[i]);
                writer.Write(data);
                if (i < row.Length - 1)
                {
                    writer.Write(",");
                }
            }

            writer.WriteLine();
        }

        public static string AppendCSVStrings(System.Collections.Generic.IEnumerable<string[]> data)
        {
            var csv = new StringBuilder();
            foreach (var row in data)
            {
                csv.Append("\n");
                GenerateCSVString(csv, row);
            }

            return csv.ToString();
        }
    }
}
