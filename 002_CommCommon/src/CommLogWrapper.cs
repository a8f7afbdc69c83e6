/*
 * Forwards comm library log entries to Serilog at debug level, prefixing each message with its log
 * type; the timestamp and categories are not used.
 */
using Serilog;
using static Dratavo.Comm.Log;

namespace CommCommon;

public class CommLogWrapper : ILogWriter
{
    private static readonly ILogger Log;
    static CommLogWrapper()
    {
        Log = Serilog.Log.ForContext<CommLogWrapper>();
    }

    public void WriteLogEntry(LogType type, string message, DateTime timeStamp, string categories = null)
    {
        Log.Debug("{S} - {Message}", type.ToString(), message);
    }
}
