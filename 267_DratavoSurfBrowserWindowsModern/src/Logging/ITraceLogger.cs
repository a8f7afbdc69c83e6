using System;

namespace Dratavo.SurfBrowser.WindowsModern.Logging
{
    /// <summary>
    /// Defines a trace logger for recording various levels of log messages.
    /// </summary>
    public interface ITraceLogger
    {
        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">The debug message to log.</param>
        void Debug(string message);

        /// <summary>
        /// Logs a debug message to a specific log.
        /// </summary>
        /// <param name="message">The debug message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        void Debug(string message, string logName);

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="message">The informational message to log.</param>
        void Info(string message);

        /// <summary>
        /// Logs an informational message to a specific log.
        /// </summary>
        /// <param name="message">The informational message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        void Info(string message, string logName);

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="message">The warning message to log.</param>
        void Warning(string message);

        /// <summary>
        /// Logs a warning message to a specific log.
        /// </summary>
        /// <param name="message">The warning message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        void Warning(string message, string logName);

        /// <summary>
        /// Logs a warning message with an exception to a specific log.
        /// </summary>
        /// <param name="message">The warning message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        /// <param name="exception">The exception associated with the warning.</param>
        void Warning(string message, string logName, Exception exception);

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">The error message to log.</param>
        void Error(string message);

        /// <summary>
        /// Logs an error message to a specific log.
        /// </summary>
        /// <param name="message">The error message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        void Error(string message, string logName);

        /// <summary>
        /// Logs an error message with an exception to a specific log.
        /// </summary>
        /// <param name="message">The error message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        /// <param name="exception">The exception associated with the error.</param>
        void Error(string message, string logName, Exception exception);

        /// <summary>
        /// Logs a fatal error message.
        /// </summary>
        /// <param name="message">The fatal error message to log.</param>
        void Fatal(string message);

        /// <summary>
        /// Logs a fatal error message to a specific log.
        /// </summary>
        /// <param name="message">The fatal error message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        void Fatal(string message, string logName);

        /// <summary>
        /// Logs a fatal error message with an exception to a specific log.
        /// </summary>
        /// <param name="message">The fatal error message to log.</param>
        /// <param name="logName">The name of the log file.</param>
        /// <param name="exception">The exception associated with the fatal error.</param>
        void Fatal(string message, string logName, Exception exception);
    }
}
