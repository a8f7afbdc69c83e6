/*
 * Levelled logging abstraction. Debug, Warn, Error and Fatal accept an optional exception, while
 * Info takes only a message. Each level exposes an enabled flag that callers can check before
 * building a message.
 */
using System;

namespace Dratavo.IoT.NetStandardCommon.Logging
{
    public interface ILogWrapper
    {
        void Debug(object message);        
        void Debug(object message, Exception ex);

        void Info(object message);
        
        void Warn(object message);        
        void Warn(object message, Exception ex);

        void Error(object message);        
        void Error(object message, Exception ex);

        void Fatal(object message);        
        void Fatal(object message, Exception ex);

        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
    }
}
