/*
 * Adapts a Microsoft ILogger to ILogWrapper through the extension methods in Log.cs. Overloads
 * that take a plain string forward every time. Overloads that take an interpolated-string handler
 * first check the matching IsXEnabled and only then turn the handler into a string. Fatal is
 * checked and written as Critical.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.CompilerServices;

namespace Dratavo.IoT.Common.Logging
{
    public class LoggerWrapper : ILogWrapper
    {
        /// <summary>
        /// The ILogger that every call in this class forwards to.
        /// </summary>
        private readonly ILogger internalLogger;

        public LoggerWrapper(ILogger logger)
        {
            internalLogger = logger;
        }

        public void Debug(string message)
        {
            // The generated Debug extension always takes an exception, so null is passed when
            // there is none.
            internalLogger.Debug(message, null);
        }

        /// <summary>
        /// The interpolated text is appended into the handler at the call site. This check only
        /// avoids building the final string when Debug is off.
        /// </summary>
        public void Debug(DefaultInterpolatedStringHandler handler)
        {
            if (IsDebugEnabled)
            {
                // ToStringAndClear returns the text and resets the handler, so it is called at
                // most once per handler.
                internalLogger.Debug(handler.ToStringAndClear(), null);
            }
        }

        public void Debug(string message, Exception ex)
        {
            internalLogger.Debug(message, ex);
        }

        public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsDebugEnabled)
            {
                internalLogger.Debug(handler.ToStringAndClear(), ex);
            }
        }

        public void Error(string message)
        {
            internalLogger.Error(message, null);
        }

        public void Error(DefaultInterpolatedStringHandler handler)
        {
            if (IsErrorEnabled)
            {
                internalLogger.Error(handler.ToStringAndClear(), null);
            }
        }

        public void Error(string message, Exception ex)
        {
            internalLogger.Error(message, ex);
        }

        public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsErrorEnabled)
            {
                internalLogger.Error(handler.ToStringAndClear(), ex);
            }
        }

        public void Fatal(string message)
        {
            internalLogger.Fatal(message, null);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler)
        {
            if (IsFatalEnabled)
            {
                internalLogger.Fatal(handler.ToStringAndClear(), null);
            }
        }

        public void Fatal(string message, Exception ex)
        {
            internalLogger.Fatal(message, ex);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsFatalEnabled)
            {
                internalLogger.Fatal(handler.ToStringAndClear(), ex);
            }
        }

        public void Info(string message)
        {
            // Info in Log.cs has no exception parameter, so nothing extra is passed.
            internalLogger.Info(message);
        }

        /// <summary>
        /// Same pattern as Debug: the string is built only when Information is enabled.
        /// </summary>
        public void Info(DefaultInterpolatedStringHandler handler)
        {
            if (IsInfoEnabled)
            {
                internalLogger.Info(handler.ToStringAndClear());
            }
        }

        public void Warn(string message)
        {
            internalLogger.Warn(message, null);
        }

        public void Warn(DefaultInterpolatedStringHandler handler)
        {
            if (IsWarnEnabled)
            {
                internalLogger.Warn(handler.ToStringAndClear(), null);
            }
        }

        public void Warn(string message, Exception ex)
        {
            internalLogger.Warn(message, ex);
        }

        public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsWarnEnabled)
            {
                internalLogger.Warn(handler.ToStringAndClear(), ex);
            }
        }

        /// <summary>
        /// Each flag asks the wrapped ILogger on every read, so changes to its filtering show up
        /// right away.
        /// </summary>
        public bool IsDebugEnabled => internalLogger.IsEnabled(LogLevel.Debug);

        public bool IsInfoEnabled => internalLogger.IsEnabled(LogLevel.Information);

        public bool IsWarnEnabled => internalLogger.IsEnabled(LogLevel.Warning);

        public bool IsErrorEnabled => internalLogger.IsEnabled(LogLevel.Error);

        /// <summary>
        /// Fatal has no level of its own in Microsoft.Extensions.Logging and is read as Critical.
        /// </summary>
        public bool IsFatalEnabled => internalLogger.IsEnabled(LogLevel.Critical);
    }
}
