/*
 * Buffers log events by serializing them onto an append-only file stream. On request it moves that
 * file aside, compresses its bytes into a time-named zip in the same directory, and deletes the
 * oldest files once the directory grows past a size cap. Open must run before any Append, because
 * both Append overloads write to the stream it creates. One static lock guards the stream and the
 * entry count for every instance. Close and Open may run inside that lock because C# locks are
 * reentrant.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using Serilog.Events;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Serialization;

namespace Dratavo.Connect.LoggingService.Client.Buffer;

public class LogBufferFile : ILogBuffer, ILogFileCompressor
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    private static readonly object fileLock = new();

    private readonly IFileCompressor fileCompressor;
    private readonly ILogFileStreamSerializer serializer;

    /// <summary>
    /// Number of entries counted toward MaxBufferSize; Open resets it from the existing file and
    /// each Append adds to it.
    /// </summary>
    private int currentBufferSize;
    private readonly string bufferFileName;
    private FileStream? fileStream;

    private const long MaxPendingBytes = 500L * 1024 * 1024; // 500 MB hard cap
    /// <summary>
    /// Running total of bytes in BufferFileDirectory; between rescans it only grows, and a fresh
    /// scan replaces it only once it reaches MaxPendingBytes.
    /// </summary>
    private long _currentTotalPendingBytes;

    /// <summary>Directory where zip files are written and from which they are uploaded.</summary>
    public string BufferFileDirectory { get; init; }

    /// <summary>Maximum number of log entries before the buffer is considered full and flushed.</summary>
    public int MaxBufferSize { private get; set; } = 1024;

    public LogBufferFile(
        string bufferFileName,
        IFileCompressor fileCompressor,
        ILogFileStreamSerializer serializer
    )
    {
        this.bufferFileName = bufferFileName;
        BufferFileDirectory = Path.GetDirectoryName(this.bufferFileName)!;
        this.fileCompressor = fileCompressor;
        this.serializer = serializer;
        (_, _currentTotalPendingBytes) = GetAllFileMetadata();
    }

    public bool Append(LogEvent logEvent, string userName)
    {
        var serializableLogEntry = LogEntryMapper.ToSerializableLogEntry(logEvent, userName);

        lock (fileLock)
        {
            serializer.SerializeAsLogEntry(fileStream!, serializableLogEntry);
            currentBufferSize++;
            // Returns false once the count reaches MaxBufferSize, for example on the 1024th entry
            // with the default, which tells the caller to flush.
            return !IsFull();
        }
    }

    public bool Append(IEnumerable<(LogEvent LogEvent, string UserName)> logEvents)
    {
        lock (fileLock)
        {
            var count = 0;

            // The whole batch is written during one hold of the lock, so entries from a concurrent
            // Append never interleave with it; the enumerable is evaluated here, inside the lock.
            foreach (var (logEvent, userName) in logEvents)
            {
                var serializableLogEntry = LogEntryMapper.ToSerializableLogEntry(logEvent, userName);
                serializer.SerializeAsLogEntry(fileStream!, serializableLogEntry);
                count++;
            }

            currentBufferSize += count;

            return !IsFull();
        }
    }

    /// <summary>Returns true when the buffer has accumulated at least <see cref="MaxBufferSize"/> entries.</summary>
    private bool IsFull()
    {
        return currentBufferSize >= MaxBufferSize;
    }

    public bool IsEmpty()
    {
        lock (fileLock)
        {
            return currentBufferSize == 0;
        }
    }

    public void Close()
    {
        lock (fileLock)
        {
            fileStream?.Close();
        }
    }

    public void Empty()
    {
        lock (fileLock)
        {
            Close();
            File.WriteAllText(bufferFileName, string.Empty);
            Open();
        }
    }

    public void Open()
    {
        Directory.CreateDirectory(BufferFileDirectory);
        Close();
        currentBufferSize = GetFileLength();
        // FileMode.Append keeps existing contents, and FileShare.ReadWrite lets other handles read
        // or write the file while this one stays open.
        fileStream = new FileStream(bufferFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        FileSystem.GiveEveryonePermission(bufferFileName);
    }

    private int GetFileLength()
    {
        return File.Exists(bufferFileName) ? File.ReadLines(bufferFileName).Count() : 0;
    }

    /// <summary>
    /// Compresses the current buffer into a timestamped zip file in <see cref="BufferFileDirectory"/>, then
    /// clears the buffer. All zip files waiting to be uploaded accumulate in
    /// <see cref="BufferFileDirectory"/> for the uploader to pick up.
    /// Returns the buffer directory, whether or not there was data to compress.
    /// </summary>
    public string CompressIntoFile()
    {
        // Returning early avoids the move-and-reopen cycle and an empty zip when nothing has been
        // appended.
        if (IsEmpty())
        {
            return BufferFileDirectory;
        }

        using (var logFileStream = ReadIntoMemoryStream())
        {
            var zipFilename = GeneratePendingZipFileName();
            fileCompressor.CompressStreamIntoFile(logFileStream, zipFilename);
            // Only the new zip's size is added; files removed by other code are not subtracted
            // until the next rescan.
            AddToCurrentTotalPendingBytes(zipFilename);
        }

        EnforcePendingStorageLimit();

        return BufferFileDirectory;
    }

    public MemoryStream ReadIntoMemoryStream()
    {
        // The buffer is renamed to a unique temp name so that, after a brief hold of the lock,
        // appends continue into a freshly opened file while the old contents are read and deleted
        // outside the lock.
        var tempBufferFilename = Path.Combine(BufferFileDirectory, Guid.NewGuid().ToString("N"));

        lock (fileLock)
        {
            Close();
            File.Move(bufferFileName, tempBufferFilename);
            Open();
        }

        var bytes = File.ReadAllBytes(tempBufferFilename);
        File.Delete(tempBufferFilename);

        return new MemoryStream(bytes);
    }

    /// <summary>
    /// Generates a unique compressed filename for pending logs, sortable by creation time.
    /// Format: timestamp_uniqueId.zip (invariant culture ensures filesystem-safe characters)
    /// Example: 20260219_141523_1234567_a1b2c3d4.zip
    /// </summary>
    private string GeneratePendingZipFileName()
    {
        var now = DateTimeOffset.UtcNow;
        var timestampIdentifier = now.ToString("yyyyMMdd_HHmmss_fffffff", CultureInfo.InvariantCulture);
        var fileIdentifier = Guid.NewGuid().ToString("N")[..8]; // 8 hex chars for uniqueness within millisecond

        return Path.Combine(BufferFileDirectory, $"{timestampIdentifier}_{fileIdentifier}.zip");
    }

    private void AddToCurrentTotalPendingBytes(string filename)
    {
        var fileInfo = new FileInfo(filename);
        if (fileInfo.Exists)
        {
            _currentTotalPendingBytes += fileInfo.Length;
        }
    }

    private (List<FileInfo> StateFiles, long StateTotalPendingBytes) GetAllFileMetadata()
    {
        try
        {
            var logDirectory = BufferFileDirectory;
            Directory.CreateDirectory(logDirectory);

            var files = new DirectoryInfo(logDirectory)
                        .GetFiles()
                        .OrderBy(f => f.Name, StringComparer.Ordinal)
                        .ToList();

            return (files, files.Sum(f => f.Length));
        }
        catch
        {
            // On any failure the scan reports no files and zero bytes, which leaves the
            // constructor's total at zero and makes EnforcePendingStorageLimit return without
            // deleting.
            return ([], 0);
        }
    }

    private void EnforcePendingStorageLimit()
    {
        // Cheap check on the cached total; the directory is rescanned only once it reaches the
        // cap.
        if (_currentTotalPendingBytes < MaxPendingBytes)
        {
            return;
        }

        var (states, totalBytes) = GetAllFileMetadata();
        _currentTotalPendingBytes = totalBytes;

        if (totalBytes <= MaxPendingBytes)
        {
            return;
        }

        // Trims to 80% of the cap, 524,288,000 × 0.80 = 419,430,400 bytes, leaving headroom before
        // the cap is reached again.
        var target = (long)(MaxPendingBytes * 0.80);

        // Files are ordered by ordinal name, so the timestamp-prefixed zips are visited oldest
        // first; the loop stops once the running total drops to the target.
        foreach (var state in states)
        {
            if (totalBytes <= target)
            {
                break;
            }

            if (string.Equals(state.Name, Path.GetFileName(bufferFileName), StringComparison.InvariantCultureIgnoreCase))
            {
                // Do not delete the buffer file from the disk while we're still writing to it.
                continue;
            }

            try
            {
                var size = state.Length;
                state.Delete();
                // A file that fails to delete is only logged and its bytes stay in totalBytes, so
                // the loop moves on to newer files.
                totalBytes -= size;
            }
            catch (Exception e)
            {
                Log.Debug("Failed to cleanup the log buffer due to exception", e);
            }
        }
    }
}
