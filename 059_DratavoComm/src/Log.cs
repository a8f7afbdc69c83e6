using System;

namespace Dratavo.Comm
{
    /// <summary>
    /// Log of the comm library. Entries go to <see cref="LogWriter"/> when one is set and their
    /// type is at or above <see cref="LogLevel"/>; without a writer nothing is logged.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Log entry types, lowest first.
        /// </summary>
        public enum LogType
        {
            Debug,
            Info,
            Notice,
            Warning,
            Error
        }

        /// <summary>
        /// Receives the entries of the comm library.
        /// </summary>
        public interface ILogWriter
        {
            void WriteLogEntry(LogType type, string message, DateTime timeStamp, string categories = null);
        }

        public static ILogWriter LogWriter { get; set; }

        public static LogType LogLevel { get; set; } = LogType.Info;

        public static void Debug(string message) => Write(LogType.Debug, message);

        public static void Debug(string format, params object[] args) => Write(LogType.Debug, format, args);

        public static void Info(string message) => Write(LogType.Info, message);

        /// <summary>
        /// Notable events of the library (start, stop, statistics).
        /// </summary>
        public static void Event(string message) => Write(LogType.Notice, message);

        public static void Warning(string message) => Write(LogType.Warning, message);

        public static void Error(string message) => Write(LogType.Error, message);

        public static void Error(string format, params object[] args) => Write(LogType.Error, format, args);

        private static void Write(LogType type, string format, object[] args)
        {
            if (LogWriter != null && type >= LogLevel)
            {
                Write(type, string.Format(format, args));
            }
        }

        private static void Write(LogType type, string message)
        {
            var writer = LogWriter;
            if (writer != null && type >= LogLevel)
            {
                writer.WriteLogEntry(type, message, DateTime.UtcNow);
            }
        }
    }
}
