/*
 * Adds helpers to IProgramTrace that write a message and an exception as one entry to the General
 * stream. LogError delegates to LogException at Error level with no message, so the default
 * wording is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.Extensions.Logging;
using Dratavo.Diagnostics;

namespace Dratavo.DirectoryServices
{
    public static class ProgramTraceExtraExtensions
    {
        public const string StreamName = "General";

        public static void LogException(this IProgramTrace trace, TraceLevel level, Exception exception, string message)
        {
            if (trace == null)
            {
                throw new ArgumentNullException("trace");
            }

            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            StringBuilder traceMessage = new StringBuilder();
            // A null, empty or whitespace message becomes a generic sentence, giving "An error
            // occurred while performing an operation. Details:" followed by the exception on the
            // next line.
            traceMessage.Append(string.IsNullOrWhiteSpace(message) ? "An error occurred while performing an operation." : message);
            traceMessage.AppendLine(" Details:");
            traceMessage.Append(exception);

            trace.Write(level, StreamName, traceMessage.ToString());
        }

        public static void LogError(this IProgramTrace trace, Exception exception)
        {
            if (trace == null)
            {
                throw new ArgumentNullException("trace");
            }

            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            LogException(trace, TraceLevel.Error, exception, null);
        }
    }
}
