namespace Dratavo.Connect.Common.Logging;

using Microsoft.Extensions.Logging;

/// <summary>
/// High-performance logging extensions using source-generated logger messages.
/// These methods provide zero-allocation logging when the log level is disabled.
/// </summary>
public static partial class Log
{
    /// <summary>
    /// Logs a debug message with optional exception.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "{msg}")]
    public static partial void Debug(this ILogger log, string msg, Exception e);

    /// <summary>
    /// Logs an information message.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Information, Message = "{msg}")]
    public static partial void Info(this ILogger log, string msg);

    /// <summary>
    /// Logs a warning message with optional exception.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "{msg}")]
    public static partial void Warn(this ILogger log, string msg, Exception e);

    /// <summary>
    /// Logs an error message with optional exception.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "{msg}")]
    public static partial void Error(this ILogger log, string msg, Exception e);

    /// <summary>
    /// Logs a fatal/critical message with optional exception.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Critical, Message = "{msg}")]
    public static partial void Fatal(this ILogger log, string msg, Exception e);
};
