/*
 * Builds the file-backed log buffer from the buffer path, a file compressor and a serializer, and
 * builds the queue that feeds it with a user-name getter, a timer scheduler and the caller's
 * uploader.
 */
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using Dratavo.Connect.LoggingService.Utilities.Scheduled;
using Dratavo.Connect.LoggingService.Utilities.UserName;

namespace Dratavo.Connect.LoggingService.Client.Buffer;

public static class Factory
{
    public static LoggingQueue CreateLoggingQueue(
        LogBufferFile logBufferFile,
        ILogFilesUploader uploader
    )
    {
        var systemUserNameGetter = new SystemUserNameGetter();
        var periodicScheduler = new TimerPeriodicScheduler();
        // The same LogBufferFile is passed twice because it implements both ILogBuffer and
        // ILogFileCompressor, so the queue appends to and compresses one file.
        return new LoggingQueue(logBufferFile, logBufferFile, systemUserNameGetter, uploader, periodicScheduler);
    }

    public static LogBufferFile CreateLogBufferFile()
    {
        var fileName = Paths.GetFileLogBuffer();
        var logFileCompressor = new DeflateFileCompressor();
        var logFileSerializer = new MessagePackLogFileSerializer();

        var result = new LogBufferFile(
          fileName,
          logFileCompressor,
          logFileSerializer);

        return result;
    }
}
