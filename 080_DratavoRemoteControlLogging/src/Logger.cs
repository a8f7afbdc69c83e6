/*
 * Static entry point for logging. Each level method formats its message with string.Format and
 * passes it, with the level, to one shared ILogger backend. The static constructor sets that
 * backend to a Log4NetLogger before any call runs.
 */
using Dratavo.RemoteControl.Logging.Loggers;
using System;

namespace Dratavo.RemoteControl.Logging
{
    public class Logger
    {
        public enum LogLevel
        {
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3
        }

        private static ILogger _logger;

        static Logger()
        {
            _logger = new Log4NetLogger();
        }

        /// <summary>
        /// The message is a composite format string, so literal braces must be doubled even when no
        /// args are passed, or string.Format throws.
        /// </summary>
        public static void Debug(string message, params object[] args)
        {
            Log(string.Format(message, args), LogLevel.Debug);
        }

        public static void Info(string message, params object[] args)
        {
            Log(string.Format(message, args), LogLevel.Info);
        }

        public static void Warning(string message, params object[] args)
        {
            Log(string.Format(message, args), LogLevel.Warning);
        }

        public static void Error(string message, params object[] args)
        {
            Log(string.Format(message, args), LogLevel.Error);
        }

        public static void Exception(Exception exception)
        {
            Log(exception.ToString(), LogLevel.Error);
        }

        private static void Log(string message, LogLevel level)
        {
            _logger.Log(message, level);
        }
    }
}
