/*
 * Source-generated ILogger extensions that log a whole string through a single {msg} placeholder.
 * Passing the text as an argument means braces inside it are not parsed as template holes. Fatal
 * maps to Critical, and Info is the only one without an exception parameter.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dratavo.IoT.Common.Logging
{
    public static partial class Log
    {
        [LoggerMessage(Level = LogLevel.Debug, Message = "{msg}")]
        public static partial void Debug(this ILogger log, string msg, Exception e);

        [LoggerMessage(Level = LogLevel.Information, Message = "{msg}")]
        public static partial void Info(this ILogger log, string msg);

        [LoggerMessage(Level = LogLevel.Warning, Message = "{msg}")]
        public static partial void Warn(this ILogger log, string msg, Exception e);

        [LoggerMessage(Level = LogLevel.Error, Message = "{msg}")]
        public static partial void Error(this ILogger log, string msg, Exception e);

        [LoggerMessage(Level = LogLevel.Critical, Message = "{msg}")]
        public static partial void Fatal(this ILogger log, string msg, Exception e);
    }
}
