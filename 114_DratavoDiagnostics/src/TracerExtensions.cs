using System.Globalization;

namespace Dratavo.Diagnostics;

/// <summary>
/// Provides extension methods that simplify working with the <see cref="ITracer"/> interface.
/// </summary>
/// <remarks>
/// The <see cref="TracerExtensions"/> static class offers a collection of extension methods designed to
/// simplify tracing operations through the <see cref="ITracer"/> interface. The methods support common tracing
/// scenarios, including formatted and unformatted tracing of different trace levels, writing messages with custom
/// formatting, and tracing exceptions or errors with or without additional messages.
///
/// Usage of these extension methods enables developers to write concise and expressive code for tracing
/// operations, eliminating the need to directly manage trace levels, format strings, or exception handling
/// boilerplate. These methods integrate seamlessly with any class implementing <see cref="ITracer"/> interface.
///
/// Key Features:
/// - Support for tracing at various severity levels (e.g., verbose, information, warning, error).
/// - Convenience methods for tracing formatted and raw text.
/// - Simplified handling of exception tracing, including optional contextual messages.
///
/// This class adheres to best practices in C# extension method design, providing developers with a cohesive and
/// user-friendly approach to tracing operations in their applications.
/// </remarks>
public static class TracerExtensions
{
    /// <summary>
    /// Writes a trace message with the specified trace level and format to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="traceLevel">The level of the trace message, indicating its severity or significance.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void Write(this ITracer tracer, TraceLevel traceLevel, string format, params object[] arguments)
    {
        // Arguments are evaluated before the call, so a blank format throws ArgumentException even
        // when the tracer is null.
        tracer.Write(traceLevel, GetFormattedText(format, arguments));
    }

    /// <summary>
    /// Writes a verbose-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void WriteVerbose(this ITracer tracer, string format, params object[] arguments)
    {
        tracer.WriteVerbose(GetFormattedText(format, arguments));
    }

    /// <summary>
    /// Writes an informational-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void WriteInformation(this ITracer tracer, string format, params object[] arguments)
    {
        tracer.WriteInformation(GetFormattedText(format, arguments));
    }

    /// <summary>
    /// Writes a warning-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void WriteWarning(this ITracer tracer, string format, params object[] arguments)
    {
        tracer.WriteWarning(GetFormattedText(format, arguments));
    }

    /// <summary>
    /// Writes an error-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void WriteError(this ITracer tracer, string format, params object[] arguments)
    {
        tracer.WriteError(GetFormattedText(format, arguments));
    }

    /// <summary>
    /// Writes a verbose-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="text">The text of the trace message to be written.</param>
    public static void WriteVerbose(this ITracer tracer, string text)
    {
        // A call with text alone binds here rather than to the params overload. Braces in the text
        // are therefore written literally and never parsed as placeholders.
        tracer.WriteMessage(TraceLevel.Verbose, text);
    }

    /// <summary>
    /// Writes an informational-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="text">The text of the trace message to be written.</param>
    public static void WriteInformation(this ITracer tracer, string text)
    {
        tracer.WriteMessage(TraceLevel.Information, text);
    }

    /// <summary>
    /// Writes a warning-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="text">The text of the trace message to be written.</param>
    public static void WriteWarning(this ITracer tracer, string text)
    {
        tracer.WriteMessage(TraceLevel.Warning, text);
    }

    /// <summary>
    /// Writes a warning-level trace message to the provided <see cref="ITracer"/> instance based
    /// on the given <see cref="Exception"/> details.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="exception">The <see cref="Exception"/> whose details are
    /// included in the trace output.</param>
    public static void WriteWarning(this ITracer tracer, Exception exception)
    {
        tracer.Write(TraceLevel.Warning, exception);
    }

    /// <summary>
    /// Writes an error-level trace message to the provided <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="text">The text of the trace message to be written.</param>
    public static void WriteError(this ITracer tracer, string text)
    {
        tracer.WriteMessage(TraceLevel.Error, text);
    }

    /// <summary>
    /// Writes an error-level trace message to the provided <see cref="ITracer"/> instance based on the given <see cref="Exception"/>.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="e">The <see cref="Exception"/> whose message and details are included in the trace output.</param>
    public static void WriteError(this ITracer tracer, Exception e)
    {
        tracer.Write(TraceLevel.Error, e);
    }

    /// <summary>
    /// Writes an error-level trace message to the provided <see cref="ITracer"/> instance
    /// based on the given <see cref="Exception"/> details and an additional error message.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="e">The <see cref="Exception"/> whose details are logged as part of the error trace message.</param>
    /// <param name="message">An additional message that provides more context for the error being traced.</param>
    public static void WriteError(this ITracer tracer, Exception e, string message)
    {
        tracer.Write(TraceLevel.Error, e, message);
    }

    /// <summary>
    /// Writes an error-level trace message to the provided <see cref="ITracer"/> instance
    /// based on the given <see cref="Exception"/> details and a formatted message.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="e">The <see cref="Exception"/> whose details are logged as part of the error trace message.</param>
    /// <param name="format">The format string used to format the trace message.</param>
    /// <param name="arguments">An array of arguments to be used in the formatted message string.</param>
    public static void WriteError(this ITracer tracer, Exception e, string format, params object[] arguments)
    {
        tracer.Write(TraceLevel.Error, e, format, arguments);
    }

    /// <summary>
    /// Writes a trace message to the specified <see cref="ITracer"/>, based on the given <see cref="TraceLevel"/> and <see cref="Exception"/>.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance where the trace message will be written.</param>
    /// <param name="traceLevel">The <see cref="TraceLevel"/> indicating the severity or importance of the trace message.</param>
    /// <param name="e">The <see cref="Exception"/> whose details will be included in the trace message.</param>
    public static void Write(this ITracer tracer, TraceLevel traceLevel, Exception e)
    {
        using var stringWriter = new StringWriter();

        // A null exception is rejected with ArgumentNullException here, before anything is traced.
        e.Write(stringWriter);
        // The traced text keeps the trailing empty line that Exception.Write appends.
        tracer.WriteMessage(traceLevel, stringWriter.ToString());
    }

    /// <summary>
    /// Writes a trace message with a specific exception to the specified <see cref="ITracer"/> instance.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="traceLevel">The trace level indicating the severity of the trace message.</param>
    /// <param name="exception">The <see cref="Exception"/> whose details will be included in the trace message.</param>
    /// <param name="message">A custom message to include in the trace output, providing additional context for the exception.</param>
    public static void Write(this ITracer tracer, TraceLevel traceLevel, Exception exception, string message)
    {
        using var stringWriter = new StringWriter();

        exception.Write(stringWriter);
        // Exception.Write already ends with an empty line, and this adds another. With "\n" as the
        // newline, the result is "details\n\n\nmessage\n", so two empty lines come before the
        // message. A null message adds only the line break.
        stringWriter.WriteLine();
        stringWriter.WriteLine(message);

        tracer.WriteMessage(traceLevel, stringWriter.ToString());
    }

    /// <summary>
    /// Writes a formatted trace message containing exception details and user-defined contextual information
    /// to the specified <see cref="ITracer"/>.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to write the trace message to.</param>
    /// <param name="traceLevel">The trace level indicating the severity or importance of the trace message.</param>
    /// <param name="e">The <see cref="Exception"/> whose details will be included in the trace message.</param>
    /// <param name="format">A composite format string used to generate custom contextual information.</param>
    /// <param name="arguments">An array of arguments that correspond to the placeholders in the format string.</param>
    public static void Write(this ITracer tracer, TraceLevel traceLevel, Exception e, string format, params object[] arguments)
    {
        // Unlike the other format overloads, this calls string.Format directly. A blank format is
        // not rejected and gives an empty or blank context line, while a null format throws
        // ArgumentNullException. Formatting runs before the exception is checked.
        tracer.Write(traceLevel, e, string.Format(CultureInfo.InvariantCulture, format, arguments));
    }

    /// <summary>
    /// Creates a <see cref="TextWriter"/> that traces the written text with the specified <see cref="TraceLevel"/> through an <see cref="ITracer"/>.
    /// </summary>
    /// <param name="tracer">An <see cref="ITracer"/> instance used to handle the trace messages.</param>
    /// <param name="traceLevel">The <see cref="TraceLevel"/> used to determine the severity of traced messages.</param>
    /// <returns>
    /// A <see cref="TextWriter"/> instance that traces written text with the given <see cref="TraceLevel"/> using the provided <see cref="ITracer"/>.
    /// </returns>
    public static TextWriter CreateWriter(this ITracer tracer, TraceLevel traceLevel)
    {
        // There is no null check here. The writer keeps the tracer and first uses it on disposal,
        // so a null tracer only fails then. Nothing is traced until the returned writer is
        // disposed.
        return new TracerTextWriter(tracer, traceLevel);
    }

    /// <summary>
    /// Creates a <see cref="TextWriter"/> that is used to write tracing information with a severity level of <see cref="TraceLevel.Error"/>.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance to use for writing trace messages.</param>
    /// <returns>A <see cref="TextWriter"/> instance associated with error-level tracing.</returns>
    public static TextWriter CreateErrorWriter(this ITracer tracer)
    {
        // Checked up front because CreateWriter accepts a null tracer, and the failure would
        // otherwise appear only when the writer is disposed.
        _ = tracer ?? throw new ArgumentNullException(nameof(tracer));

        return tracer.CreateWriter(TraceLevel.Error);
    }

    /// <summary>
    /// Creates a <see cref="TextWriter"/> that writes information tracing output using the specified <see cref="ITracer"/>.
    /// </summary>
    /// <param name="tracer">The <see cref="ITracer"/> instance responsible for handling tracing information.</param>
    /// <returns>A <see cref="TextWriter"/> configured for writing information-level tracing output.</returns>
    public static TextWriter CreateInformationWriter(this ITracer tracer)
    {
        // Same early check as in CreateErrorWriter.
        _ = tracer ?? throw new ArgumentNullException(nameof(tracer));

        return tracer.CreateWriter(TraceLevel.Information);
    }

    /// <summary>
    /// Writes the specified exception's details to the provided TextWriter.
    /// </summary>
    /// <param name="exception">The exception whose details are to be written.</param>
    /// <param name="writer">The TextWriter to which the exception's details will be written.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the <paramref name="exception"/> or <paramref name="writer"/> is null.
    /// </exception>
    public static void Write(this Exception exception, TextWriter writer)
    {
        if (exception == null)
            throw new ArgumentNullException(nameof(exception));

        if (writer == null)
            throw new ArgumentNullException(nameof(writer));

        var message = InternalTraceHelper.FormatErrorMessage(exception, string.Empty);

        writer.WriteLine(message);
        // Every exception block ends with a line break and an empty line. The overload that
        // appends a message builds on this layout.
        writer.WriteLine();
    }

    /// <summary>
    /// Shared by the format-and-arguments overloads. Extra arguments are ignored, and a placeholder
    /// with no matching argument, such as "{1}" with one argument, throws FormatException.
    /// </summary>
    private static string GetFormattedText(string format, params object[] arguments)
    {
        // Null, empty and white-space-only formats all throw ArgumentException. The invariant
        // culture keeps numbers and dates independent of the current culture, so "{0:N1}" with
        // 1234.5 gives "1,234.5" everywhere.
        if (! string.IsNullOrWhiteSpace(format))
            return string.Format(CultureInfo.InvariantCulture, format, arguments);

        throw new ArgumentException(nameof(format));
    }

    private static void WriteMessage(this ITracer tracer, TraceLevel traceLevel, string text)
    {
        // The text and exception overloads reach the tracer only through here. A null tracer
        // therefore fails with ArgumentNullException rather than a NullReferenceException.
        if (tracer == null)
            throw new ArgumentNullException(nameof(tracer));

        tracer.Write(traceLevel, text);
    }
}
