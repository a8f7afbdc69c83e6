using System;
using System.Runtime.CompilerServices;

namespace Dratavo.IoT.Common.Logging;

/// <summary>
/// Common Logging interface wrapper.
/// </summary>
/// <seealso cref="Serilog.ILogger" />
public interface ILogWrapper
{
    /// <summary>
    /// Debugs the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Debug(string message);

    /// <summary>
    /// Debugs with cached string interpolation handler to avoid intermediate string allocations.
    /// </summary>
    /// <param name="handler"></param>
    void Debug(DefaultInterpolatedStringHandler handler);

    /// <summary>
    /// Debugs the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The ex.</param>
    void Debug(string message, Exception ex);

    /// <summary>
    /// Debugs the specified message.
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="ex">The ex.</param>
    void Debug(DefaultInterpolatedStringHandler handler, Exception ex);

    /// <summary>
    /// Informations the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Info(string message);

    /// <summary>
    /// Informations with cached string interpolation handler to avoid intermediate string allocations.
    /// </summary>
    /// <param name="handler"></param>
    void Info(DefaultInterpolatedStringHandler handler);

    /// <summary>
    /// Warns the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Warn(string message);

    /// <summary>
    /// Warns with cached string interpolation handler to avoid intermediate string allocations.
    /// </summary>
    /// <param name="handler"></param>
    void Warn(DefaultInterpolatedStringHandler handler);
        
    /// <summary>
    /// Warns the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The ex.</param>
    void Warn(string message, Exception ex);

    /// <summary>
    /// Warns the specified message.
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="ex">The ex.</param>
    void Warn(DefaultInterpolatedStringHandler handler, Exception ex);

    /// <summary>
    /// Errors the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Error(string message);

    /// <summary>
    /// Errors with cached string interpolation handler to avoid intermediate string allocations.
    /// </summary>
    /// <param name="handler"></param>
    void Error(DefaultInterpolatedStringHandler handler);

    /// <summary>
    /// Errors the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The ex.</param>
    void Error(string message, Exception ex);

    /// <summary>
    /// Errors the specified message.
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="ex">The ex.</param>
    void Error(DefaultInterpolatedStringHandler handler, Exception ex);

    /// <summary>
    /// Fatals the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void Fatal(string message);

    /// <summary>
    /// Fatals with cached string interpolation handler to avoid intermediate string allocations.
    /// </summary>
    /// <param name="handler"></param>
    void Fatal(DefaultInterpolatedStringHandler handler);

    /// <summary>
    /// Fatals the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="ex">The ex.</param>
    void Fatal(string message, Exception ex);

    /// <summary>
    /// Fatals the specified message.
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="ex">The ex.</param>
    void Fatal(DefaultInterpolatedStringHandler handler, Exception ex);

    /// <summary>
    /// Check if the level is enabled.
    /// </summary>
    bool IsDebugEnabled { get; }

    /// <summary>
    /// Check if the level is enabled.
    /// </summary>
    bool IsInfoEnabled { get; }

    /// <summary>
    /// Check if the level is enabled.
    /// </summary>
    bool IsWarnEnabled { get; }

    /// <summary>
    /// Check if the level is enabled.
    /// </summary>
    bool IsErrorEnabled { get; }

    /// <summary>
    /// Check if the level is enabled.
    /// </summary>
    bool IsFatalEnabled { get; }
}
