using System;
using NLog;

namespace Dratavo.IoT.NetStandardCommon.Logging
{
    public class SafeLogWrapper : ILogWrapper
    {
        private ILogWrapper _internalLogger;
        private readonly Type _loggerType;
        
        public SafeLogWrapper(Type type)
        {
            _loggerType = type;
        }

        private bool CheckInitialize()
        {
            if (_internalLogger != null)
            {
                return true;
            }

            if (!GlobalLogManager.Initialized)
            {
                return false;
            }

            _internalLogger = GlobalLogManager.CreateLogWrapper(_loggerType);
            return true;
        }
        
        #region ILogWrapper Members
        public void Debug(object message)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Debug(message);
        }

        public void Debug(object message, Exception ex)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Debug(message, ex);
        }

        public void Error(object message)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Error(message);
        }

        public void Error(object message, Exception ex)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Error(message, ex);
        }

        public void Fatal(object message)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Fatal(message);
        }

        public void Fatal(object message, Exception ex)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Fatal(message, ex);
        }

        public void Info(object message)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Info(message);
        }

        public void Warn(object message)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Warn(message);
        }

        public void Warn(object message, Exception ex)
        {
            if (!CheckInitialize()) return;
            _internalLogger.Warn(message, ex);
        }

        public bool IsDebugEnabled => CheckInitialize() && _internalLogger.IsDebugEnabled;

        public bool IsInfoEnabled => CheckInitialize() && _internalLogger.IsInfoEnabled;

        public bool IsWarnEnabled => CheckInitialize() && _internalLogger.IsWarnEnabled;

        public bool IsErrorEnabled => CheckInitialize() && _internalLogger.IsErrorEnabled;

        public bool IsFatalEnabled => CheckInitialize() && _internalLogger.IsFatalEnabled;

        #endregion
    }
}
