/*
 * Plain string calls go straight to NLog, which does its own filtering. Handler calls check the
 * Is...Enabled flag first and build the string only when that level is on. Exception overloads
 * accept null and swap the argument order, because NLog takes the exception before the message.
 * Info has no exception overload.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace Dratavo.Connect.Common.Logging
{
    /// <summary>
    /// ILogWrapper implementation which forwards messages to NLog logger.
    /// </summary>
    public class NLogWrapper : ILogWrapper
    {
        /// <summary>
        /// Supplied by the caller; this class never creates or disposes loggers.
        /// </summary>
        private readonly ILogger internalLogger;

        /// <summary>
        /// There is no null check, so a null logger fails only at the first call.
        /// </summary>
        public NLogWrapper(ILogger nLogLogger)
        {
            internalLogger = nLogLogger;
        }

        // Debug

        public void Debug(string message) => internalLogger.Debug(message);

        public void Debug(DefaultInterpolatedStringHandler handler)
        {
            if (IsDebugEnabled)
                internalLogger.Debug(handler.ToStringAndClear());
        }

        /// <summary>
        /// This uses NLog's exception-first signature, and a null ex is passed on as is.
        /// </summary>
        public void Debug(string message, Exception? ex) => internalLogger.Debug(ex, message);

        /// <summary>
        /// The handler is consumed by ToStringAndClear only on the enabled path.
        /// </summary>
        public void Debug(DefaultInterpolatedStringHandler handler, Exception? ex)
        {
            if (IsDebugEnabled)
                internalLogger.Debug(ex, handler.ToStringAndClear());
        }

        // Error

        public void Error(string message) => internalLogger.Error(message);

        public void Error(DefaultInterpolatedStringHandler handler)
        {
            if (IsErrorEnabled)
                internalLogger.Error(handler.ToStringAndClear());
        }


        /// <summary>
        /// Same argument swap as Debug: the exception comes before the message for NLog.
        /// </summary>
        public void Error(string message, Exception? ex) => internalLogger.Error(ex, message);

        public void Error(DefaultInterpolatedStringHandler handler, Exception? ex)
        {
            if (IsErrorEnabled)
                internalLogger.Error(ex, handler.ToStringAndClear());
        }

        // Fatal

        public void Fatal(string message) => internalLogger.Fatal(message);

        public void Fatal(DefaultInterpolatedStringHandler handler)
        {
            if (IsFatalEnabled)
                internalLogger.Fatal(handler.ToStringAndClear());
        }

        public void Fatal(string message, Exception? ex) => internalLogger.Fatal(ex, message);

        public void Fatal(DefaultInterpolatedStringHandler handler, Exception? ex)
        {
            if (IsFatalEnabled)
                internalLogger.Fatal(ex, handler.ToStringAndClear());
        }

        // Info

        public void Info(string message) => internalLogger.Info(message);

        public void Info(DefaultInterpolatedStringHandler handler)
        {
            if (IsInfoEnabled)
                internalLogger.Info(handler.ToStringAndClear());
        }

        // Warn

        public void Warn(string message) => internalLogger.Warn(message);

        public void Warn(DefaultInterpolatedStringHandler handler)
        {
            if (IsWarnEnabled)
                internalLogger.Warn(handler.ToStringAndClear());
        }

        public void Warn(string message, Exception? ex) => internalLogger.Warn(ex, message);

        public void Warn(DefaultInterpolatedStringHandler handler, Exception? ex)
        {
            if (IsWarnEnabled)
                internalLogger.Warn(ex, handler.ToStringAndClear());
        }
        
        // Level

        public bool IsDebugEnabled => internalLogger.IsDebugEnabled;

        /// <summary>
        /// Each flag is read from NLog on every access rather than cached.
        /// </summary>
        public bool IsInfoEnabled => internalLogger.IsInfoEnabled;

        public bool IsWarnEnabled => internalLogger.IsWarnEnabled;

        public bool IsErrorEnabled => internalLogger.IsErrorEnabled;

        public bool IsFatalEnabled => internalLogger.IsFatalEnabled;
    }
}
