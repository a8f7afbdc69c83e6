using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Dratavo.Connect.Common.Logging
{
    public class LoggerWrapper : ILogWrapper
    {
        private readonly ILogger internalLogger;

        public LoggerWrapper(ILogger logger)
        {
            internalLogger = logger;
        }

#if DEBUG
        [SuppressMessage("Maintainability", "CA1502", Justification = "Used for testing with debug build")]
#endif

        public void Debug(string message)
        {
            Log.Debug(internalLogger, message, null);
        }

        public void Debug(DefaultInterpolatedStringHandler handler)
        {
            if (IsDebugEnabled)
            {
                Log.Debug(internalLogger, handler.ToStringAndClear(), null);
            }
        }

        public void Debug(string message, Exception ex)
        {
            Log.Debug(internalLogger, message, ex);
        }

        public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsDebugEnabled)
            {
                Log.Debug(internalLogger, handler.ToStringAndClear(), ex);
            }
        }

        public void Error(string message)
        {
            Log.Error(internalLogger, message, null);
        }

        public void Error(DefaultInterpolatedStringHandler handler)
        {
            if (IsErrorEnabled)
            {
                Log.Error(internalLogger, handler.ToStringAndClear(), null);
            }
        }

        public void Error(string message, Exception ex)
        {
            Log.Error(internalLogger, message, ex);
        }

        public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsErrorEnabled)
            {
                Log.Error(internalLogger, handler.ToStringAndClear(), ex);
            }
        }

        public void Fatal(string message)
        {
            Log.Fatal(internalLogger, message, null);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler)
        {
            if (IsFatalEnabled)
            {
                Log.Fatal(internalLogger, handler.ToStringAndClear(), null);
            }
        }

        public void Fatal(string message, Exception ex)
        {
            Log.Fatal(internalLogger, message, ex);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsFatalEnabled)
            {
                Log.Fatal(internalLogger, handler.ToStringAndClear(), ex);
            }
        }

        public void Info(string message)
        {
            Log.Info(internalLogger, message);
        }

        public void Info(DefaultInterpolatedStringHandler handler)
        {
            if (IsInfoEnabled)
            {
                Log.Info(internalLogger, handler.ToStringAndClear());
            }
        }

        public void Warn(string message)
        {
            Log.Warn(internalLogger, message, null);
        }

        public void Warn(DefaultInterpolatedStringHandler handler)
        {
            if (IsWarnEnabled)
            {
                Log.Warn(internalLogger, handler.ToStringAndClear(), null);
            }
        }

        public void Warn(string message, Exception ex)
        {
            Log.Warn(internalLogger, message, ex);
        }

        public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (IsWarnEnabled)
            {
                Log.Warn(internalLogger, handler.ToStringAndClear(), ex);
            }
        }

        public bool IsDebugEnabled => internalLogger.IsEnabled(LogLevel.Debug);
        public bool IsInfoEnabled => internalLogger.IsEnabled(LogLevel.Information);
        public bool IsWarnEnabled => internalLogger.IsEnabled(LogLevel.Warning);
        public bool IsErrorEnabled => internalLogger.IsEnabled(LogLevel.Error);
        public bool IsFatalEnabled => internalLogger.IsEnabled(LogLevel.Critical);
    }
}
