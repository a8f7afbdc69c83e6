using static Dratavo.Comm.Log;
using System;
using System.Diagnostics.CodeAnalysis;
using Log = log4net.LogManager;
using ILog = log4net.ILog;
using Dratavo.Comm.Protocol;
using Dratavo.XSight.Framework.Core;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Simple log writer to pass Comm events to log4net
/// </summary>
internal sealed class Log4NetWriter : ILogWriter
{
    private static readonly ILog _logger = Log.GetLogger(typeof(Log4NetWriter));

    /// <summary>
    /// Sets Comm's LogLevel to the most verbose level log4net has enabled. Trace, Verbose and Debug
    /// all map to Debug.
    /// </summary>
    public static void Init()
    {
        LogWriter = new Log4NetWriter();
        if (_logger.IsTraceEnabled() || _logger.IsVerboseEnabled() || _logger.IsDebugEnabled)
        {
            LogLevel = LogType.Debug;
        }
        else if (_logger.IsInfoEnabled)
        {
            LogLevel = LogType.Info;
        }
        else if (_logger.IsWarnEnabled)
        {
            LogLevel = LogType.Warning;
        }
        else
        {
            LogLevel = LogType.Error;
        }
    }

    /// <inheritdoc />
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public void WriteLogEntry(LogType type, string message, DateTime timeStamp,
        string categories = null)
    {
        switch (type)
        {
            case LogType.Debug:
                _logger.Debug(message);
                break;

            case LogType.Error:
                _logger.Error(message);
                break;
            case LogType.Info:
                _logger.Info(message);
                break;
            // Notice has no log4net level of its own and is written as Info. Types without a case
            // are dropped.
            case LogType.Notice:
                _logger.Info(message);
                break;
            case LogType.Warning:
                _logger.Warn(message);
                break;
        }
    }
}
