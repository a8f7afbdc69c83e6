/*
 * Adapts a Serilog ILogger to ILogWrapper, mapping Info to Information and Warn to Warning. Plain
 * string overloads pass the text to Serilog at once. Interpolated-handler overloads first check
 * that the level is enabled and only then turn the handler into a string.
 */
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Common.Logging;

using Serilog;
using Serilog.Events;

/// <summary>
/// The captured logger decides which levels are enabled; a logger built by SerilogConfigHelper, for
/// example, follows LogLevelUpdater.LevelSwitch.
/// </summary>
public class SerilogWrapper(ILogger internalLogger) : ILogWrapper
{
    /// <summary>
    /// The string goes in as Serilog's message template, so braces inside it are read as
    /// placeholders, not literal text.
    /// </summary>
    public void Debug(string message) => internalLogger.Debug(message);

    public void Debug(DefaultInterpolatedStringHandler handler)
    {
        if (IsDebugEnabled)
        {
            // ToStringAndClear builds the text and releases the handler's buffer; when Debug is
            // off, the string is never built.
            internalLogger.Debug(handler.ToStringAndClear());
        }
    }

    public void Debug(string message, Exception ex)
    {
        // Serilog takes the exception first, so the arguments are swapped from this interface's
        // message-then-exception order.
        internalLogger.Debug(ex, message);
    }

    public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
    {
        if (IsDebugEnabled)
        {
            internalLogger.Debug(ex, handler.ToStringAndClear());
        }
    }

    public void Error(string message) => internalLogger.Error(message);

    public void Error(DefaultInterpolatedStringHandler handler)
    {
        if (IsErrorEnabled)
        {
            internalLogger.Error(handler.ToStringAndClear());
        }
    }

    public void Error(string message, Exception ex)
    {
        internalLogger.Error(ex, message);
    }

    public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
    {
        if (IsErrorEnabled)
        {
            internalLogger.Error(ex, handler.ToStringAndClear());
        }
    }

    public void Fatal(string message) => internalLogger.Fatal(message);

    public void Fatal(DefaultInterpolatedStringHandler handler)
    {
        if (IsFatalEnabled)
        {
            internalLogger.Fatal(handler.ToStringAndClear());
        }
    }

    public void Fatal(string message, Exception ex)
    {
        internalLogger.Fatal(ex, message);
    }

    public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
    {
        if (IsFatalEnabled)
        {
            internalLogger.Fatal(ex, handler.ToStringAndClear());
        }
    }

    public void Info(string message) => internalLogger.Information(message);

    public void Info(DefaultInterpolatedStringHandler handler)
    {
        if (IsInfoEnabled)
        {
            internalLogger.Information(handler.ToStringAndClear());
        }
    }

    public void Warn(string message) => internalLogger.Warning(message);

    public void Warn(DefaultInterpolatedStringHandler handler)
    {
        if (IsWarnEnabled)
        {
            internalLogger.Warning(handler.ToStringAndClear());
        }
    }

    public void Warn(string message, Exception ex)
    {
        internalLogger.Warning(ex, message);
    }

    public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
    {
        if (IsWarnEnabled)
        {
            internalLogger.Warning(ex, handler.ToStringAndClear());
        }
    }

    /// <summary>
    /// These ask the wrapped logger each time, so they follow any level switch it was built with.
    /// </summary>
    public bool IsDebugEnabled => internalLogger.IsEnabled(LogEventLevel.Debug);
    public bool IsInfoEnabled => internalLogger.IsEnabled(LogEventLevel.Information);
    public bool IsWarnEnabled => internalLogger.IsEnabled(LogEventLevel.Warning);
    public bool IsErrorEnabled => internalLogger.IsEnabled(LogEventLevel.Error);
    public bool IsFatalEnabled => internalLogger.IsEnabled(LogEventLevel.Fatal);
}
