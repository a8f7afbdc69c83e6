/*
 * Forwards trace messages at debug, info, warning, error and fatal levels to a log4net logger.
 * Overloads that take a log name prefix the message as logName|message, and overloads that take an
 * exception pass it to log4net with the message. The constructor records the process id in
 * log4net's global context as pid and loads log4net configuration through XmlConfigurator, which
 * reads the application's config file.
 */
using System;
using System.Diagnostics;
using log4net;
using log4net.Config;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Logging
{
    /// <see cref="ITraceLogger" />
    internal sealed class Log4NetTraceLogger : ITraceLogger
    {
        private readonly ILog _logger;

        public Log4NetTraceLogger(ILog traceLog)
        {
            _logger = traceLog ?? throw new ArgumentNullException(nameof(traceLog));
            // Global context properties appear on every event, so pattern layouts can print this
            // value as %property{pid}.
            GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
            // Configuration is loaded again each time a logger is constructed.
            XmlConfigurator.Configure();
        }

        /// <see cref="ITraceLogger.Debug(string)" />
        public void Debug(string message)
        {
            _logger.Debug(message);
        }

        /// <see cref="ITraceLogger.Debug(string,string)" />
        public void Debug(string message, string logName)
        {
            // Example: Debug("started", "Tabs") logs "Tabs|started".
            message = string.Concat(logName, "|", message);
            _logger.Debug(message);
        }

        /// <see cref="ITraceLogger.Info(string)" />
        public void Info(string message)
        {
            _logger.Info(message);
        }

        /// <see cref="ITraceLogger.Info(string,string)" />
        public void Info(string message, string logName)
        {
            message = string.Concat(logName, "|", message);
            _logger.Info(message);
        }

        /// <see cref="ITraceLogger.Warning(string)" />
        public void Warning(string message)
        {
            _logger.Warn(message);
        }

        /// <see cref="ITraceLogger.Warning(string,string)" />
        public void Warning(string message, string logName)
        {
            message = string.Concat(logName, "|", message);
            _logger.Warn(message);
        }

        /// <see cref="ITraceLogger.Warning(string,string,Exception)" />
        public void Warning(string message, string logName, Exception exception)
        {
            message = string.Concat(logName, "|", message);
            // The exception is passed separately so log4net renders it after the message.
            _logger.Warn(message, exception);
        }

        /// <see cref="ITraceLogger.Error(string)" />
        public void Error(string message)
        {
            _logger.Error(message);
        }

        /// <see cref="ITraceLogger.Error(string,string)" />
        public void Error(string message, string logName)
        {
            message = string.Concat(logName, "|", message);
            _logger.Error(message);
        }

        /// <see cref="ITraceLogger.Error(string,string,Exception)" />
        public void Error(string message, string logName, Exception exception)
        {
            message = string.Concat(logName, "|", message);
            _logger.Error(message, exception);
        }

        /// <see cref="ITraceLogger.Fatal(string)" />
        public void Fatal(string message)
        {
            _logger.Fatal(message);
        }

        /// <see cref="ITraceLogger.Fatal(string,string)" />
        public void Fatal(string message, string logName)
        {
            message = string.Concat(logName, "|", message);
            _logger.Fatal(message);
        }

        /// <see cref="ITraceLogger.Fatal(string,string,Exception)" />
        public void Fatal(string message, string logName, Exception exception)
        {
            message = string.Concat(logName, "|", message);
            _logger.Fatal(message, exception);
        }

    }
}
