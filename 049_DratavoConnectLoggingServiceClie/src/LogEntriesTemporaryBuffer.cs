using System.Collections.Concurrent;
using System.IO.Compression;
using Serilog.Events;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Serialization;

namespace Dratavo.Connect.LoggingService.Client.Buffer;

public interface ILogBuffer
{
    int MaxBufferSize { set; }

    /// <summary>
    /// Appends a log entry to the buffer.
    /// </summary>
    /// <param name="logEvent">The log event to append.</param>
    /// <param name="userName">The user name to associate with the log entry.</param>
    /// <returns>True if the buffer still has capacity after appending, false if the buffer is full.</returns>
    bool Append(LogEvent logEvent, string userName);

    /// <summary>
    /// Same return rule as the single-entry overload.
    /// </summary>
    bool Append(IEnumerable<(LogEvent LogEvent, string UserName)> logEvents);

    void Close();

    void Empty();

    void Open();

    /// <summary>
    /// Hands back the buffered bytes and leaves the buffer open and empty for new entries.
    /// </summary>
    MemoryStream ReadIntoMemoryStream();

    bool IsEmpty();
}

public interface ILogFileCompressor
{
    /// <summary>
    /// Returns the directory holding pending archives, even when there was nothing to compress.
    /// </summary>
    string CompressIntoFile();
}
