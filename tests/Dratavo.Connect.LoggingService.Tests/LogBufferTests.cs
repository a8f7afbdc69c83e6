using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.LoggingService.Client.Buffer;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using Serilog.Events;
using Serilog.Parsing;
using Xunit;

namespace Dratavo.Connect.LoggingService.Tests;

public sealed class LogBufferTests : IDisposable
{
    /// <summary>
    /// A new folder per test instance; Dispose deletes it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "ls-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Fixed time at +02:00 so the UTC conversion can be checked: 10:00+02:00 is stored as 08:00Z.
    /// </summary>
    internal static LogEvent Event(string text, LogEventLevel level = LogEventLevel.Information, params (string Name, object Value)[] props)
    {
        var template = new MessageTemplateParser().Parse(text);
        var properties = props.Select(p => new LogEventProperty(p.Name, new ScalarValue(p.Value)));
        return new LogEvent(new DateTimeOffset(2024, 5, 6, 10, 0, 0, TimeSpan.FromHours(2)), level, null, template, properties);
    }

    private LogBufferFile NewBuffer() =>
        new(Path.Combine(dir, "LogBuffer.bin"), new DeflateFileCompressor(), new MessagePackLogFileSerializer());

    /// <summary>
    /// Undoes the archive steps: inflate the file, then read the MessagePack entries.
    /// </summary>
    private static List<SerializableLogEntry> ReadArchive(string zip) =>
        new MessagePackLogFileSerializer()
            .DeserializeLogFileAsync(new MemoryStream(new DeflateFileCompressor().DecompressBytesIntoBytes(File.ReadAllBytes(zip))), CancellationToken.None)
            .GetAwaiter().GetResult();

    [Fact]
    public void BufferedEventsAreArchivedAndReadBack()
    {
        var buffer = NewBuffer();
        buffer.Open();
        // ComponentId, TransactionId and SourceContext are lifted into their own fields;
        // SourceContext becomes LoggerName.
        buffer.Append(Event("Device {DeviceId} offline", LogEventLevel.Warning, ("DeviceId", "dev-7"), ("ComponentId", "MS"), ("TransactionId", 42), ("SourceContext", "Dratavo.X")), "alice");
        // The batch overload takes (event, user) pairs.
        buffer.Append([(Event("second"), "bob")]);

        // CompressIntoFile returns the folder the archive was written to.
        Assert.Equal(dir, buffer.CompressIntoFile());
        buffer.Close();

        var zip = Assert.Single(Directory.GetFiles(dir, "*.zip"));
        var entries = ReadArchive(zip);
        Assert.Equal(2, entries.Count);
        var first = entries[0];
        Assert.Equal("Device \"dev-7\" offline", first.Message);
        Assert.Equal("Warning", first.Level);
        Assert.Equal("dev-7", first.DeviceId);
        Assert.Equal("MS", first.ComponentId);
        Assert.Equal(42, first.TransactionId);
        Assert.Equal("Dratavo.X", first.LoggerName);
        Assert.Equal("alice", first.UserName);
        Assert.Equal(new DateTimeOffset(2024, 5, 6, 8, 0, 0, TimeSpan.Zero), first.TimeStamp);
        // Without SourceContext the logger name falls back to "Unknown".
        Assert.Equal(("second", "bob", "Unknown"), (entries[1].Message, entries[1].UserName, entries[1].LoggerName));
        Assert.True(buffer.IsEmpty());
    }

    [Fact]
    public void AppendReportsFullBufferAndEmptyBufferMakesNoArchive()
    {
        var buffer = NewBuffer();
        buffer.MaxBufferSize = 2;
        buffer.Open();
        // Compressing an empty buffer writes no archive.
        buffer.CompressIntoFile();
        Assert.Empty(Directory.GetFiles(dir, "*.zip"));

        Assert.True(buffer.Append(Event("one"), "u"));
        // A full buffer is reported by Append returning false; with a limit of 2 that happens on
        // the second event.
        Assert.False(buffer.Append(Event("two"), "u"));
        buffer.Close();
    }

    [Fact]
    public async Task FullQueueFlushesArchiveAndStartsUpload()
    {
        var uploader = new RecordingUploader();
        var buffer = NewBuffer();
        var queue = Factory.CreateLoggingQueue(buffer, uploader);
        queue.MaxBufferSize = 2;
        queue.Open();

        queue.Append([Event("a"), Event("b")]);

        // The upload runs on another thread; this waits up to 100 × 50 ms = 5 seconds for it.
        for (var i = 0; i < 100 && uploader.Uploads == 0; i++)
        {
            await Task.Delay(50);
        }

        Assert.True(uploader.Uploads >= 1);
        queue.Close();
        var zip = Assert.Single(Directory.GetFiles(dir, "*.zip"));
        // Both events end up in one archive, in append order.
        Assert.Equal(["a", "b"], ReadArchive(zip).Select(e => e.Message));
    }

    [Fact]
    public async Task CloseWaitsForARunningFlushBeforeClosingTheUploader()
    {
        var uploader = new BlockingUploader();
        var queue = Factory.CreateLoggingQueue(NewBuffer(), uploader);
        queue.MaxBufferSize = 2;
        queue.Open();
        queue.Append([Event("a"), Event("b")]);
        // Close starts only once the uploader is inside UploadLogs and blocked.
        Assert.True(uploader.Entered.Wait(TimeSpan.FromSeconds(5)));

        var close = Task.Run(queue.Close);
        // Gives Close 300 ms in which it would reach the uploader if it did not wait for the
        // flush.
        await Task.Delay(300);
        uploader.Release.Set();
        await close;

        Assert.False(uploader.ClosedDuringUpload);
    }

    /// <summary>
    /// Records whether Close came while UploadLogs was still blocked. The flag is volatile because
    /// the two run on different threads.
    /// </summary>
    private sealed class BlockingUploader : ILogFilesUploader
    {
        public readonly ManualResetEventSlim Entered = new(), Release = new();
        public bool ClosedDuringUpload;
        private volatile bool uploading;

        public void Close() => ClosedDuringUpload |= uploading;

        public void UploadLogs()
        {
            uploading = true;
            Entered.Set();
            Release.Wait();
            uploading = false;
        }
    }

    private sealed class RecordingUploader : ILogFilesUploader
    {
        public int Uploads;

        public void Close()
        {
        }

        /// <summary>
        /// Interlocked because uploads run on a background thread while the test reads the count.
        /// </summary>
        public void UploadLogs() => Interlocked.Increment(ref Uploads);
    }
}
