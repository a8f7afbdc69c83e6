using System.Buffers.Binary;
using System.IO;
using System.Linq;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using PocketType = Dratavo.Comm.Protocol.RemoteControl.MessageType;
using Xunit;

namespace Dratavo.Comm.Tests;

public class FramingTests
{
    /// <summary>
    /// The rules the connection rests on: a frame starts with its whole length and the version
    /// byte, large payloads go compressed, a partial frame is not taken; queued messages come out
    /// High, Intermediate, Medium; a pocket frame carries its signature, length and type.
    /// </summary>
    [Fact]
    public void FramesAndPrioritiesFollowTheProtocolRules()
    {
        MessageFactory.Register(typeof(MessageFromPAtoMS));
        // 5000 repeated characters compress well, so the frame must end up shorter than the
        // payload alone.
        var message = new MessageFromPAtoMS { cid = "pa", mid = "m", trids = [1, 2], inputNgJson = new string('x', 5000), ackid = 9 };
        foreach (var version in new[] { CommVersion.Comm1, CommVersion.CommV208 })
        {
            var frame = message.Serialize(version).ToArray();
            // The first four bytes are the big-endian length of the whole frame, including those
            // four bytes.
            Assert.Equal(frame.Length, BinaryPrimitives.ReadInt32BigEndian(frame));
            Assert.Equal((byte)version, frame[4]);
            Assert.True(frame.Length < 5000);

            // One byte short: the header can be read, but the message must not be.
            var partial = new MemoryStream(frame, 0, frame.Length - 1);
            Assert.True(MessageHeader.GetMessageInfo(partial, out var length, out _, out var type));
            Assert.Equal((22, frame.Length), (type, length));
            // An incomplete frame gives null, not an exception, so the reader can wait for more
            // bytes.
            Assert.Null(MessageFactory.Deserialize(partial));

            var copy = Assert.IsType<MessageFromPAtoMS>(MessageFactory.Deserialize(new MemoryStream(frame)));
            Assert.Equal((message.inputNgJson, 9u), (copy.inputNgJson, copy.ackid));
            Assert.Equal(new uint[] { 1, 2 }, copy.trids);
        }

        var queue = new ConcurrentPriorityQueue<Message>();
        var medium = new MessageFromServer();
        var intermediate = new MessageFromServer { Priority = MessageHeader.MessagePriority.Intermediate };
        var high = new MessageFromServer { Priority = MessageHeader.MessagePriority.High };
        var medium2 = new MessageFromServer();
        foreach (var queued in new[] { medium, intermediate, high, medium2 })
        {
            Assert.True(queue.Enqueue(queued));
        }
        // Each of the four dequeues is mapped to null on failure, so a missing message shows up in
        // the order.
        var order = Enumerable.Range(0, 4).Select(_ => queue.Dequeue(out var m, 0, default) ? m : null).ToArray();
        // Equal priorities keep their insertion order: medium comes out before medium2.
        Assert.Equal(new Message[] { high, intermediate, medium, medium2 }, order);

        var pocket = new PocketCommMsg(PocketType.PC_SEND_BLOB);
        var blob = Enumerable.Range(0, 600).Select(i => (byte)(i % 7)).ToArray();
        pocket.Payload.Write(blob);
        // The same signature byte has to be given to Deserialize to read the frame back.
        using var pocketFrame = pocket.Serialize(true, 0x5A);
        Assert.Equal(214, PocketMessage.GetMessageInfo(pocketFrame, out var pocketLength, out var pocketType));
        Assert.Equal(((int)pocketFrame.Length, (int)PocketType.PC_SEND_BLOB), (pocketLength, pocketType));
        var received = new PocketCommMsg();
        received.Deserialize(pocketFrame, 0x5A);
        Assert.Equal(blob, received.Payload.ToArray());
    }

    /// <summary>
    /// A payload that deflate makes larger goes out uncompressed, with no bytes of the discarded
    /// compressed attempt left behind.
    /// </summary>
    [Fact]
    public void IncompressiblePayloadFrameEqualsTheUncompressedFrame()
    {
        var data = new byte[5000];
        // Random bytes from a fixed seed do not compress, and they are the same on every run.
        new System.Random(1).NextBytes(data);
        var packed = new BlobMsg { Data = data }.Serialize(CommVersion.Comm2).ToArray();
        var plain = new BlobMsg { Data = data, CompressionLevel = System.IO.Compression.CompressionLevel.NoCompression }.Serialize(CommVersion.Comm2).ToArray();
        // Compared byte for byte, so any bytes left over from the compressed attempt would break
        // the equality.
        Assert.Equal(plain, packed);
    }

    /// <summary>
    /// A minimal message that writes only a blob, so the compression path can be tested without a
    /// real message type.
    /// </summary>
    private sealed class BlobMsg() : Message(250)
    {
        public byte[] Data { get; set; } = [];

        protected override void SerializePayload(DratavoStreamWriter writer) => writer.WriteBlob(Data);
    }
}
