/*
 * Adapts a log4net ILog to ILogWrapper. Plain string overloads pass straight through and leave
 * level filtering to log4net. Handler overloads first check the matching Is...Enabled flag and
 * build the final string only when that level is on. Info has no exception overload here.
 */
using System;
using System.Runtime.CompilerServices;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Dratavo.Connect.Common.Logging
{
    public class Log4NetWrapper : ILogWrapper
    {
        /// <summary>
        /// Set once in the constructor; every log call and level query goes through it.
        /// </summary>
        private readonly ILog internalLogger;

        /// <summary>
        /// There is no null check, so a null logger fails only at the first logging call.
        /// </summary>
        public Log4NetWrapper(ILog log4NetLogger)
        {
            internalLogger = log4NetLogger;
        }

        /// <summary>
        /// log4net names the logger after T's full type name.
        /// </summary>
        public static Log4NetWrapper Create<T>() => new(LogManager.GetLogger(typeof(T)));

        // Debug

        public void Debug(string message) => internalLogger.Debug(message);

        /// <summary>
        /// The compiler fills the handler at the call site before this runs. ToStringAndClear
        /// produces the string and empties the handler, so that copy must not be used again.
        /// </summary>
        public void Debug(DefaultInterpolatedStringHandler handler)
        {
            if (IsDebugEnabled)
                internalLogger.Debug(handler.ToStringAndClear());
        }

        public void Debug(string message, Exception ex) => internalLogger.Debug(message, ex);

        /// <summary>
        /// Same gate as above; the exception is logged only when the level is enabled.
        /// </summary>
        public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsDebugEnabled)
                internalLogger.Debug(handler.ToStringAndClear(), ex);
        }

        // Error

        public void Error(string message) => internalLogger.Error(message);

        public void Error(DefaultInterpolatedStringHandler handler)
        {
            if (IsErrorEnabled)
                internalLogger.Error(handler.ToStringAndClear());
        }


        /// <summary>
        /// log4net takes the message first and the exception second.
        /// </summary>
        public void Error(string message, Exception ex) => internalLogger.Error(message, ex);

        public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsErrorEnabled)
                internalLogger.Error(handler.ToStringAndClear(), ex);
        }

        // Fatal

        public void Fatal(string message) => internalLogger.Fatal(message);

        public void Fatal(DefaultInterpolatedStringHandler handler)
        {
            if (IsFatalEnabled)
                internalLogger.Fatal(handler.ToStringAndClear());
        }

        public void Fatal(string message, Exception ex) => internalLogger.Fatal(message, ex);

        public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsFatalEnabled)
                internalLogger.Fatal(handler.ToStringAndClear(), ex);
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

        public void Warn(string message, Exception ex) => internalLogger.Warn(message, ex);

        public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsWarnEnabled)
                internalLogger.Warn(handler.ToStringAndClear(), ex);
        }
        
        // Level

        public bool IsDebugEnabled => internalLogger.IsDebugEnabled;

        /// <summary>
        /// Level flags are read from the log4net logger on each access; nothing is cached here.
        /// </summary>
        public bool IsInfoEnabled => internalLogger.IsInfoEnabled;

        public bool IsWarnEnabled => internalLogger.IsWarnEnabled;

        public bool IsErrorEnabled => internalLogger.IsErrorEnabled;

        public bool IsFatalEnabled => internalLogger.IsFatalEnabled;
    }
}
