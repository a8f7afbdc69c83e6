using System.Text;

namespace Dratavo.Diagnostics;

internal static class InternalTraceHelper
{
    /// <summary>
    /// Gives the message (when there is one) on its own line, followed by the exception's type,
    /// message, inner exceptions and stack trace.
    /// </summary>
    internal static string FormatErrorMessage(Exception exception, string message)
    {
        var builder = new StringBuilder();

        if (!string.IsNullOrEmpty(message))
            builder.AppendLine(message);

        builder.Append(exception);
        return builder.ToString();
    }
}
