/*
 * Placeholder logger that GlobalLogManager hands out before logging is initialized. Every member
 * first calls CheckInitialize. While GlobalLogManager.Initialized is false, messages are dropped
 * and every IsXEnabled returns false. Once Initialized is true, the first call asks
 * GlobalLogManager for a real wrapper and caches it. After that, every call forwards to the cached
 * wrapper without further checks.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dratavo.IoT.Common.Logging
{
    public class SafeLogWrapper : ILogWrapper
    {
        /// <summary>
        /// Null until the first call made after initialization, then assigned once and reused.
        /// </summary>
        private ILogWrapper _internalLogger;
        /// <summary>
        /// Kept so the real wrapper can be created for the same type later.
        /// </summary>
        private readonly Type _loggerType;

        public SafeLogWrapper(Type type)
        {
            _loggerType = type;
        }

        /// <summary>
        /// Returns true when a real wrapper is available, creating it on demand; a false result
        /// means the caller must not touch _internalLogger.
        /// </summary>
        private bool CheckInitialize()
        {
            if (_internalLogger != null)
            {
                return true;
            }

            //Check if LogManager has been initialized
            if (!GlobalLogManager.Initialized)
            {
                return false;
            }

            // Initialized is already true here, so GlobalLogManager takes its factory path instead
            // of returning another SafeLogWrapper.
            _internalLogger = GlobalLogManager.CreateLogWrapper(_loggerType);
            return true;
        }

        public void Debug(string message)
        {
            if (!CheckInitialize())
            {
                // Messages logged before initialization are discarded, not queued for later.
                return;
            }
            // Forwarded unchanged, so the inner wrapper decides level filtering.
            _internalLogger.Debug(message);
        }

        public void Debug(DefaultInterpolatedStringHandler handler)
        {
            if (!CheckInitialize())
            {
                return;
            }
            // The handler is passed through as is; the inner wrapper decides whether to turn it
            // into a string.
            _internalLogger.Debug(handler);
        }

        public void Debug(string message, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Debug(message, ex);
        }

        public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Debug(handler, ex);
        }

        public void Error(string message)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Error(message);
        }

        public void Error(DefaultInterpolatedStringHandler handler)
        {
            if (!CheckInitialize())
            {
                return;
            }

            // Unlike the Debug overloads, Error, Fatal, Info and Warn follow the same
            // guard-then-forward pattern with no extra logic.
            _internalLogger.Error(handler);
        }

        public void Error(string message, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Error(message, ex);
        }

        public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Error(handler, ex);
        }

        public void Fatal(string message)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Fatal(message);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Fatal(handler);
        }

        public void Fatal(string message, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Fatal(message, ex);
        }

        public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Fatal(handler, ex);
        }

        public void Info(string message)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Info(message);
        }

        public void Info(DefaultInterpolatedStringHandler handler)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Info(handler);
        }

        public void Warn(string message)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Warn(message);
        }

        public void Warn(DefaultInterpolatedStringHandler handler)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Warn(handler);
        }

        public void Warn(string message, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Warn(message, ex);
        }

        public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
        {
            if (!CheckInitialize())
            {
                return;
            }
            _internalLogger.Warn(handler, ex);
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so before initialization this is false and callers
        /// guarding on it skip their work.
        /// </summary>
        public bool IsDebugEnabled => CheckInitialize() && _internalLogger.IsDebugEnabled;

        public bool IsInfoEnabled => CheckInitialize() && _internalLogger.IsInfoEnabled;

        public bool IsWarnEnabled => CheckInitialize() && _internalLogger.IsWarnEnabled;

        public bool IsErrorEnabled => CheckInitialize() && _internalLogger.IsErrorEnabled;

        /// <summary>
        /// Reading any of these flags can itself create the inner wrapper, just as a log call
        /// would.
        /// </summary>
        public bool IsFatalEnabled => CheckInitialize() && _internalLogger.IsFatalEnabled;
    }
}
