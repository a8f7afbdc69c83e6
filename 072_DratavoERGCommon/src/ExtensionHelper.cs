using System;
using System.IO;
using System.Text;

namespace Dratavo.ERG.Common
{
    public static class ExtensionHelper
    {
        /// <summary>Replaces the first occurence of the string.</summary>
        /// <param name="text">The text to search.</param>
        /// <param name="search">The string to search for.</param>
        /// <param name="replace">The replace value.</param>
        /// <returns>string.</returns>
        public static string ReplaceFirst(this string text, string search, string replace)
        {

            // This uses a culture-sensitive search, and an empty search matches at position 0.
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            // For example, ("a-b-c", "-", "+") returns "a+b-c".
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Creates the message to be logged from an exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>The error message to log</returns>
        public static string GetMessageForException(this Exception ex)
        {
            // The output holds, for each level of the exception chain, its message and full
            // ToString(), followed by the outer stack trace.
            StringBuilder sb = new StringBuilder();

            using (StringWriter sr = new StringWriter(sb))
            {
                WriteException(sr, ex);
            }

            // StackTrace is null for an exception that was never thrown.
            if (ex.StackTrace != null)
                sb.AppendLine(ex.StackTrace.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Writes the error details to the writer passed and in case of inner exception recursively calls it again.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="exception">The exception.</param>
        private static void WriteException(TextWriter textWriter, Exception exception)
        {
            textWriter.WriteLine(exception.Message);
            // ToString() already contains inner exceptions and stack traces, so the recursion
            // below repeats that detail for each level.
            textWriter.WriteLine(exception);

            if (exception.InnerException != null)
            {
                WriteException(textWriter, exception.InnerException);
            }
        }
    }
}
