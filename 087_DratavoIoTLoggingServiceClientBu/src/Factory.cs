/*
 * Wires up the file-backed logging pipeline: CreateLogBufferFile builds a buffer at the configured
 * path with Deflate compression and MessagePack serialization, and CreateLoggingQueue wraps that
 * buffer with the system user name, the given uploader and a timer-driven flush scheduler.
 */
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.LoggingService.Serialization.Binary;
using Dratavo.IoT.LoggingService.Utilities.Compression;
using Dratavo.IoT.LoggingService.Utilities.Scheduled;
using Dratavo.IoT.LoggingService.Utilities.UserName;

namespace Dratavo.IoT.LoggingService.Client.Buffer;

public static class Factory
{
    public static LoggingQueue CreateLoggingQueue(LogBufferFile logBufferFile, ILogFilesUploader uploader)
    {
        var userNameGetter = new SystemUserNameGetter();
        // The one buffer instance is passed both as store and as compressor, so flushes compress
        // exactly what appends wrote.
        return new LoggingQueue(logBufferFile, logBufferFile, userNameGetter, uploader, new TimerPeriodicScheduler());
    }

    public static LogBufferFile CreateLogBufferFile()
    {
        var bufferFileName = Paths.GetFileLogBuffer();
        var compressor = new DeflateFileCompressor();
        var serializer = new MessagePackLogFileSerializer();

        return new LogBufferFile(bufferFileName, compressor, serializer);
    }
}
