/*
 * Keeps log events as serialized entries in an append-only file and counts them, so appends can
 * report when MaxBufferSize is reached. Open must run before any Append, because appends write
 * through the stream it creates, and Open also seeds the count from the existing file. To drain
 * the buffer, ReadIntoMemoryStream renames the file to a temporary name under the lock and reopens
 * a fresh one, so appends continue while the old contents are read. CompressIntoFile then writes
 * those bytes as a zip beside the buffer.
 */
using System.Runtime.InteropServices;
using Serilog.Events;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.LoggingService.Serialization;
using Dratavo.IoT.LoggingService.Serialization.Binary;
using Dratavo.IoT.LoggingService.Utilities.Compression;
using ILogFileSerializer =
    Dratavo.IoT.LoggingService.Serialization.ILogFileStreamSerializer;

namespace Dratavo.IoT.LoggingService.Client.Buffer;

public class LogBufferFile : ILogBuffer, ILogFileCompressor
{
    /// <summary>
    /// Static, so it serializes file access across every LogBufferFile instance, not just this one.
    /// </summary>
    private static readonly object fileLock = new();
    private readonly IFileCompressor fileCompressor;

    private readonly ILogFileSerializer serializer;
    private int currentBufferSize;

    private readonly string bufferFileName;

    private FileStream? fileStream;

    public string BufferFileDirectory { get; init; }

    public int MaxBufferSize { private get; set; } = 1024;

    public LogBufferFile(string bufferFileName, IFileCompressor fileCompressor, ILogFileSerializer serializer)
    {
        this.bufferFileName = bufferFileName;
        BufferFileDirectory = Path.GetDirectoryName(this.bufferFileName)!;
        this.fileCompressor = fileCompressor;
        this.serializer = serializer;
    }

    public bool Append(LogEvent logEvent, string userName)
    {
        var serializedEvent = LogEntryMapper.ToSerializableLogEntry(logEvent, userName);
        lock (fileLock)
        {
            serializer.SerializeAsLogEntry(fileStream!, serializedEvent);
            currentBufferSize++;

            // Returns false once full: with MaxBufferSize 1024 and 1023 entries, this append makes
            // 1024 and returns false, which tells LoggingQueue to flush.
            return !IsFull();
        }
    }

    public bool Append(IEnumerable<(LogEvent, string)> logEvents)
    {
        lock (fileLock)
        {
            var count = 0;
            foreach (var (logEvent, userName) in logEvents)
            {
                var serializedEvent = LogEntryMapper.ToSerializableLogEntry(logEvent, userName);
                serializer.SerializeAsLogEntry(fileStream!, serializedEvent);
                count++;
            }

            currentBufferSize += count;
            return !IsFull();
        }
    }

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
            // Monitor locks are reentrant, so Close and Open can run while fileLock is held; the
            // file is truncated and reopened, and Open then reads zero lines and resets the count
            // to 0.
            Close();
            File.WriteAllText(bufferFileName, string.Empty);
            Open();
        }
    }

    public void Open()
    {
        // Throws before touching the file on non-Windows hosts.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("LogBufferFile only supports Windows OS.");
        }

        Directory.CreateDirectory(BufferFileDirectory);
        Close();
        currentBufferSize = GetFileLength();
        // FileMode.Append creates the file if it is absent and writes at its end;
        // FileShare.ReadWrite lets other handles read or write the file meanwhile.
        fileStream = new FileStream(bufferFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        FileSystem.GiveEveryonePermission(bufferFileName);
    }

    private int GetFileLength()
    {
        if (!File.Exists(bufferFileName))
        {
            return 0;
        }

        // The line count of the existing file becomes the starting size; a missing file, as after
        // ReadIntoMemoryStream moves it away, yields 0.
        return File.ReadLines(bufferFileName)
            .Count();
    }

    public string CompressIntoFile()
    {
        if (!IsEmpty())
        {
            using var memoryStream = ReadIntoMemoryStream();
            // Guid "N" format gives 32 hex digits without hyphens, so each zip gets a distinct
            // name in the buffer directory.
            var temporaryFileName = GenerateTempFileName() + ".zip";
            fileCompressor.CompressStreamIntoFile(memoryStream, temporaryFileName);
        }

        // The directory is returned whether or not a zip was written.
        return BufferFileDirectory;
    }

    private string GenerateTempFileName()
    {
        return Path.Combine(BufferFileDirectory, Guid.NewGuid().ToString("N"));
    }

    public MemoryStream ReadIntoMemoryStream()
    {
        var tempFileName = GenerateTempFileName();
        lock (fileLock)
        {
            Close();
            // Moving the file and reopening under the lock hands appends a new empty file at once;
            // Open finds no file and resets the count to 0.
            File.Move(bufferFileName, tempFileName);
            Open();
        }

        // Reading and deleting the moved copy happen outside the lock, so appends are not blocked
        // by this I/O.
        var bytes = File.ReadAllBytes(tempFileName);
        File.Delete(tempFileName);
        return new MemoryStream(bytes);
    }
}
