/*
 * Logging contract with five levels, Debug through Fatal, in the same order as TelemetryLogLevel.
 * Every level takes either a plain string or an interpolated-string handler. Every level except
 * Info also has overloads that take an exception.
 */
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Common.Logging;

public interface ILogWrapper
{
    void Debug(string message);
    /// <summary>
    /// The handler overloads let callers pass an interpolated string directly. The Is*Enabled flags
    /// below can be checked before building a costly message.
    /// </summary>
    void Debug(DefaultInterpolatedStringHandler handler);
    void Debug(string message, Exception ex);
    void Debug(DefaultInterpolatedStringHandler handler, Exception ex);

    void Info(string message);
    void Info(DefaultInterpolatedStringHandler handler);

    void Warn(string message);
    void Warn(DefaultInterpolatedStringHandler handler);
    void Warn(string message, Exception ex);
    void Warn(DefaultInterpolatedStringHandler handler, Exception ex);

    void Error(string message);
    void Error(DefaultInterpolatedStringHandler handler);
    void Error(string message, Exception ex);
    void Error(DefaultInterpolatedStringHandler handler, Exception ex);

    void Fatal(string message);
    void Fatal(DefaultInterpolatedStringHandler handler);
    void Fatal(string message, Exception ex);
    void Fatal(DefaultInterpolatedStringHandler handler, Exception ex);

    bool IsDebugEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsWarnEnabled { get; }
    bool IsErrorEnabled { get; }
    bool IsFatalEnabled { get; }
}
