using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Serialization;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using MessagePack;
using Xunit;

namespace Dratavo.Connect.LoggingService.Tests;

public class LogFileFormatTests
{
    // A frame whose TransactionId (key 1) is a string instead of an int.
    private static byte[] BadFrame()
    {
        var buffer = new ArrayBufferWriter<byte>();
        var writer = new MessagePackWriter(buffer);
        // Two elements: index 0 holds a valid string, index 1 a string where an int is expected.
        writer.WriteArrayHeader(2);
        writer.Write("component");
        writer.Write("not-a-number");
        writer.Flush();
        return buffer.WrittenSpan.ToArray();
    }

    [Fact]
    public async Task CorruptFrameIsSkippedAndTheRestIsRead()
    {
        var serializer = new MessagePackLogFileSerializer();
        var stream = new MemoryStream();
        serializer.SerializeAsLogEntry(stream, new SerializableLogEntry { Message = "before", TimeStamp = DateTimeOffset.UnixEpoch });
        // The bad frame sits between two valid ones, and reading must resume after it.
        stream.Write(BadFrame());
        serializer.SerializeAsLogEntry(stream, new SerializableLogEntry { Message = "after", Priority = 3, TimeStamp = DateTimeOffset.UnixEpoch });
        stream.Position = 0;

        var entries = await serializer.DeserializeLogFileAsync(stream, CancellationToken.None);

        Assert.Equal(["before", "after"], entries.ConvertAll(e => e.Message));
        // Priority survives as a byte.
        Assert.Equal((byte)3, entries[1].Priority);
    }

    [Fact]
    public void AnalyzerNamesTheMismatchedKeyOrReportsUnreadableFrame()
    {
        var frame = MessagePackBadFrameAnalyzer.Analyze(new ReadOnlySequence<byte>(BadFrame()));
        Assert.Equal((2, 1, "Int32?", MessagePackType.String), (frame.ArrayLength, frame.FirstMismatchedIndex, frame.ExpectedAtIndex, frame.ActualToken));

        // Five bytes end inside the first string; such a frame is reported with ArrayLength -1 and
        // no index.
        var truncated = MessagePackBadFrameAnalyzer.Analyze(new ReadOnlySequence<byte>(BadFrame()[..5]));
        Assert.Equal(-1, truncated.ArrayLength);
        Assert.Null(truncated.FirstMismatchedIndex);

        // A top-level string is not an array, but its token type is still reported.
        var notArray = MessagePackBadFrameAnalyzer.Analyze(new ReadOnlySequence<byte>(MessagePackSerializer.Serialize("text")));
        Assert.Equal((-1, MessagePackType.String), (notArray.ArrayLength, notArray.ActualToken));
    }

    [Fact]
    public void MapperDropsUnparsableNumbersAndPrefersShortTypeName()
    {
        // "x1" is not a number and 300 exceeds a byte's 0–255 range, so both come out null.
        // ShortTypeName wins over SourceContext, and no user is given.
        var logEvent = LogBufferTests.Event("m", props: [("TransactionId", "x1"), ("Priority", 300), ("ShortTypeName", "Sink"), ("SourceContext", "Full.Sink"), ("OperationId", "op")]);

        var entry = LogEntryMapper.ToSerializableLogEntry(logEvent);

        Assert.Null(entry.TransactionId);
        Assert.Null(entry.Priority);
        Assert.Equal("Sink", entry.LoggerName);
        Assert.Equal("op", entry.OperationId);
        Assert.Null(entry.UserName);
    }
}
