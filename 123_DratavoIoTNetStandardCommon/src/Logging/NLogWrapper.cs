/*
 * Adapts an NLog ILogger to the ILogWrapper interface by forwarding each call to the same-level
 * NLog method. The enabled-state properties read straight from the wrapped logger.
 */
namespace Dratavo.IoT.NetStandardCommon.Logging
{
    using NLog;
    using System;
    public class NLogWrapper : ILogWrapper
    {
        private readonly ILogger internalLogger;

        public NLogWrapper(ILogger nLogLogger)
        {
            internalLogger = nLogLogger;
        }

        public void Debug(object message)
        {
            internalLogger.Debug(message);
        }

        /// <summary>
        /// The message must be a string or null here, because the cast fails for other types. The
        /// exception goes first to match NLog's overload order.
        /// </summary>
        public void Debug(object message, Exception ex)
        {
            internalLogger.Debug(ex, (string)message);
        }

        public void Error(object message)
        {
            internalLogger.Error(message);
        }

        public void Error(object message, Exception ex)
        {
            internalLogger.Error(ex, (string)message);
        }

        public void Fatal(object message)
        {
            internalLogger.Fatal(message);
        }

        public void Fatal(object message, Exception ex)
        {
            internalLogger.Fatal(ex, (string)message);
        }

        public void Info(object message)
        {
            internalLogger.Info(message);
        }

        /// <summary>
        /// These flags mirror whatever NLog's current configuration enables, so they change when
        /// NLog's rules change.
        /// </summary>
        public bool IsDebugEnabled => internalLogger.IsDebugEnabled;

        public bool IsInfoEnabled => internalLogger.IsInfoEnabled;

        public bool IsWarnEnabled => internalLogger.IsWarnEnabled;

        public bool IsErrorEnabled => internalLogger.IsErrorEnabled;

        public bool IsFatalEnabled => internalLogger.IsFatalEnabled;

        public void Warn(object message)
        {
            internalLogger.Warn(message);
        }

        public void Warn(object message, Exception ex)
        {
            internalLogger.Warn(ex, (string)message);
        }
    }
}
