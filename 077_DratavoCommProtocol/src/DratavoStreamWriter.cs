using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Dratavo.Comm;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Serialization functions according to DRATAVO's encoding of bit defining types, strings, and blobs.
    /// </summary>
    public class DratavoStreamWriter : BinaryWriter
    {
        /// <summary>
        /// The writer creates and owns this MemoryStream, so disposing the writer also closes it.
        /// </summary>
        public DratavoStreamWriter()
        : base(new MemoryStream(), DratavoStreamEncoding)
        {}

        /// <summary>
        /// leaveOpen is true, so disposing the writer leaves the caller's stream open and the
        /// caller keeps ownership.
        /// </summary>
        public DratavoStreamWriter(Stream stream)
        : base(stream, DratavoStreamEncoding, true)
        {
        }

        public virtual CommVersion CommVersion
        {
            get { return CommVersion.Comm1; }
        }

        /// <summary>
        /// Only Comm1 and Comm2 map to a writer; any other version throws, so adding a version
        /// needs a case here and in the stream overload.
        /// </summary>
        public static DratavoStreamWriter GetWriter(CommVersion commVersion)
        {
            switch (commVersion)
            {
                case CommVersion.Comm1:
                    return new DratavoStreamWriter();
                case CommVersion.Comm2:
                    return new DratavoStreamWriter2();
                default:
                    throw new System.NotImplementedException(String.Format("Unknown COMM version {0}", commVersion));
            }
        }

        public static DratavoStreamWriter GetWriter(Stream stream, CommVersion commVersion)
        {
            switch (commVersion)
            {
                case CommVersion.Comm1:
                    return new DratavoStreamWriter(stream);
                case CommVersion.Comm2:
                    return new DratavoStreamWriter2(stream);
                default:
                    throw new System.NotImplementedException(String.Format("Unknown COMM version {0}", commVersion));
            }
        }

        /// <summary>
        /// Used to define string encoding for Comm1. Derived class DratavoStreamWriter2 uses other endoding.
        /// </summary>
        internal static Encoding DratavoStreamEncoding
        {
            get;
        } = new UnicodeEncoding(
                bigEndian: false, // byte order (0xFFFE), detection must be done in byte-to-char conversion method
                byteOrderMark: false,
                throwOnInvalidBytes: false); // throw on invalid character OR ignore them

        /// <summary>
        /// Sends a managed string.
        /// <param name="value">The managed string to send</param>
        /// </summary>
        public virtual void WriteDratavoString(string value)
        {
            // incl. the terminating character.
            int length = value?.Length ?? 0;
            // The prefix counts bytes, terminator included, at two bytes per char: "ab" gives (2 +
            // 1) * 2 = 6. Null and empty both write 2 followed by a lone terminator, so a reader
            // cannot tell them apart.
            Write((length + 1) * 2);
            if (length > 0)
            {
                // Chars go through the UTF-16 little-endian encoding, so string bytes are
                // little-endian even though every integer in this class is big-endian.
                Write(value!.ToCharArray(), 0, length);
            }

            Write('\0');
        }

        /// <summary>
        /// Sends a managed string.
        /// </summary>
        /// <param name="value">The managed string to send</param>
        public override void Write(string? value)
        {
            // Routes every BinaryWriter string write to the length-prefixed format instead of the
            // base 7-bit length format.
            WriteDratavoString(value!);
        }

        /// <summary>
        /// Sends a blob.
        /// </summary>
        /// <param name="buffer">The blob data</param>
        /// <param name="offset">Offset into the buffer to be sent</param>
        /// <param name="count">Number of bytes to send</param>
        public void WriteBlob(byte[] buffer, int offset, int count)
        {
            // The count prefix is big-endian; the payload bytes go out unchanged through the base
            // array write.
            Write(count);
            if (count > 0)
            {
                Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Sends a blob.
        /// </summary>
        /// <param name="buffer">The blob to send</param>
        public void WriteBlob(byte[] buffer)
        {
            // A null buffer writes only a zero count.
            WriteBlob(buffer, 0, buffer != null ? buffer.Length : 0);
        }

        /// <summary>
        /// Sends a blob.
        /// </summary>
        /// <param name="buffer">The blob to send</param>
        public void WriteBlob(ReadOnlySpan<byte> buffer)
        {
            Write(buffer.Length);
            if (buffer.Length > 0)
            {
                // sends the bytes from the source array
                Write(buffer);
            }
        }

        /// <summary>
        /// Serializes value to 8-byte with endianess conversion
        /// </summary>
        /// <param name="value"></param>
        public void Write(DateTime value)
        {
            // converts value to 8byte then write it
            Write(Extension.ToInt64(value, 0));
        }

        /// <summary>
        /// Serializes value to 16-byte
        /// </summary>
        /// <param name="guid"></param>
        public void Write(Guid guid)
        {
            // ToByteArray converts a 16byte to byte[]
            Write(guid.ToByteArray());
        }

        public void Write(DratavoKeyString value)
        {
            // A null key writes the same bytes as an empty string.
            WriteDratavoString(value?.ToString());
        }

        /// <summary>
        /// Write 64bit integer representing a point in time, coded as the number of file times (100s-of-nanosecond intervals) since January 1, 1601.
        /// </summary>
        /// <param name="value">A DateTimeOffset instance serialized to 64-bit integer.</param>
        public void Write(DateTimeOffset value)
        {
            // ToFileTime returns an Int64 representing a time represented by the current instance using condensed format,
            // representing the number of evenly spaced, non-overlapping units of time that have elapsed since 12:00 midnight, January 1, 0001
            // in the Coordinated Universal Time (UTC) calendar (that is, 12:00 midnight, January 1, 1601 in the Gregorian calendar).

            Write(value.ToFileTime());
        }

        /// <summary>
        /// Write representation of a value from TimeSpan.
        /// </summary>
        /// <param name="value">A TimeSpan instance serialized to 64-bit number of milliseconds its value represents.</param>
        public void Write(TimeSpan value)
        {
            // TotalMilliseconds converts the value of the current TimeSpan to its equivalent fractional number of millisecond

            Write(value.TotalMilliseconds);
        }

        /// <summary>
        /// Null and empty collections both write a count of 0 with no items, so a reader sees them
        /// as the same.
        /// </summary>
        public void Write<T>(ICollection<T>? collection, Action<DratavoStreamWriter, T> serializer)
        {
            Write(collection != null ? collection.Count : 0);
            if (collection != null)
            {
                foreach (T item in collection)
                {
                    serializer(this, item);
                }
            }
        }

        [Obsolete("Used by CommVersion.Comm1 Committer, use Write(uint) for general case.")]
        public void WriteCompressedInt(uint value) => Write7BitEncodedInt((int)value);

        /// <summary> Must be used only for prepending length at the very beginning of a message. </summary>
        public void Update(long offset, uint value)
        {
            // The stream must be seekable. The position is saved and restored so that later writes
            // continue at the end of the message.
            long crt = BaseStream.Position;
            BaseStream.Position = offset;
            // This always writes exactly four big-endian bytes, so the placeholder reserved at the
            // offset must be four bytes wide.
            WriteFixedInt32((int)value);
            BaseStream.Position = crt;
        }
        /// <summary> Must be used only for prepending length at the very beginning of a message. </summary>
        public void Update(long offset, ushort value)
        {
            long crt = BaseStream.Position;
            BaseStream.Position = offset;
            // Two big-endian bytes; the placeholder at the offset must be two bytes wide.
            WriteFixedInt16((Int16)value);
            BaseStream.Position = crt;
        }

        // NetworkOrder :
        // PCs use low-byte first (little-endian) ordering internally. 
        // However, some CPUs use high-byte first (big-endian) ordering internally.

        // Network order is also known as big-endian order.

        /// <summary>
        /// Used to convert short, int, or long numbers from host byte order to network byte order, since most computers are little-endian 
        /// and network byte order is big-endian.
        /// </summary>
        /// <param name="value">The number to convert, expressed in host byte order.</param>
        public override void Write(Int16 value) => base.Write(IPAddress.HostToNetworkOrder(value));

        /// <summary>
        /// The cast keeps the bits: 0xFFFF becomes -1 and still goes out as FF FF.
        /// </summary>
        public override void Write(UInt16 value) => Write((short)value);

        /// <summary>
        /// Converts the value from host byte order (little endian) to network byte order (big endian byte order).
        /// </summary>
        /// <param name="value">value(int) - Value to convert from host to network byte order. </param>
        public override void Write(Int32 value) => base.Write(IPAddress.HostToNetworkOrder(value));

        public override void Write(UInt32 value) => Write((int)value);

        /// <summary>
        /// Converts a long value from host byte order (little endian) to network byte order (big endian byte order).
        /// </summary>
        /// <param name="value"> </param>
        public override void Write(Int64 value) => base.Write(IPAddress.HostToNetworkOrder(value));

        public override void Write(UInt64 value) => base.Write(IPAddress.HostToNetworkOrder((Int64)value));


        // Used for serialization to interop with COMM 1.0 code, that for codegen reasons can only send long (and not ulong) values as is on the wire. 
        // It is UNSAFE to use this for any 64-bit values that are REALLY representing unsigned 64-bit numbers. Only signed 64-bit numbers are safe to report if the leading bit is 0.
        // It is MANDATORY to use this when the other side is using any COMM 1.0 serialization deserialize values into long (and not ulong).
        public virtual void WriteLegacy(long value) => WriteLegacy((ulong)value);
        /// <summary>
        /// The low 32 bits come first, then the high 32 bits, each big-endian. 0x0000000100000002
        /// becomes 00 00 00 02 00 00 00 01.
        /// </summary>
        public virtual void WriteLegacy(UInt64 value)
        {
            // ulong mask value
            Write((UInt32)(value & 0xFFFFFFFFUL));
            Write((UInt32)((value >> 32) & 0xFFFFFFFFUL));
        }

        public override void Write(Single value)
        {
            // The float's IEEE bits are reinterpreted as an int, so the four bytes go out
            // big-endian with no numeric conversion.
            int data = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            WriteFixedInt32(data);
        }

        public override void Write(Double value)
        {
            // The double's bits go through the Int64 override, so they are written as eight
            // big-endian bytes.
            Write(BitConverter.ToInt64(BitConverter.GetBytes(value), 0));
        }

        /// <summary>
        /// The double's bits use the legacy word order: low 32 bits first, then high.
        /// </summary>
        public virtual void WriteLegacy(Double value) => WriteLegacy(BitConverter.ToUInt64(BitConverter.GetBytes(value), 0));

        // COMM2.0 Serialization deserialization use these instead
        public void WriteFixedInt16(Int16 value) => base.Write(IPAddress.HostToNetworkOrder(value));
        public void WriteFixedInt32(Int32 value) => base.Write(IPAddress.HostToNetworkOrder(value));
    }

    /// <summary>
    /// Represents a lazily sorted timeout queue.
    /// </summary>
    /// <typeparam name="T">Item that is enqueued within the timeout queue.</typeparam>
    internal sealed class TimeoutQueue<T>
    {
        /// <summary>
        /// 1 while a timer loop is active. It is set and reset only under the queue lock, so at
        /// most one loop runs at a time.
        /// </summary>
        private int _running;
        private readonly Queue<(T item, int time)> _queue = new Queue<(T, int)>();

        /// <summary>
        /// The timout in milliseconds for the items within the queue.
        /// </summary>
        public int TimeoutMilliseconds { get; set; }

        /// <summary>
        /// The precision of the timeout timer. 
        /// This should only be modified to stress testing scenario.
        /// The default is 200ms.
        /// </summary>
        public int TimerPrecisionMilliseconds { get; set; } = 200;

        /// <summary>
        /// The action that will be invoked when a queued item has expired.
        /// </summary>
        public Action<T> OnTimeout { get; set; }

        /// <summary>
        /// The cancellation token to cancel the timer when it's necessary.
        /// </summary>
        public System.Threading.CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Enqueues an item into the queue and start a timer if necessary.
        /// </summary>
        /// <param name="item">The item to be enqueued.</param>
        public void Enqueue(T item)
        {
            bool start;
            lock (_queue)
            {
                start = System.Threading.Interlocked.CompareExchange(ref _running, 1, 0) == 0;
                // Items are queued in TickCount order, so the head is always the oldest and the
                // first one due.
                _queue.Enqueue((item, Environment.TickCount));
            }
            // StartTimer is not awaited; it runs on its own and Enqueue returns at once.
            if (start) StartTimer();
        }

        /// <summary>
        /// Starts a timer that waits for the oldest item in the queue to timeout and invokes the <see cref="OnTimeout" /> delegate.
        /// Subsequently it waits for future items to timeout until the queue is empty, in which case the timer is stopped.
        /// </summary>
        private async System.Threading.Tasks.Task StartTimer()
        {
            int wait = Math.Max(TimeoutMilliseconds, 1);
            while (wait > 0)
            {
                try
                {
                    // The extra precision delay lets the oldest item be past due when the wait
                    // ends, so one wake-up can expire several items.
                    await System.Threading.Tasks.Task.Delay(wait + TimerPrecisionMilliseconds, CancellationToken);
                    wait = 0;
                    while (true)
                    {
                        T item;
                        lock (_queue)
                        {
                            if (_queue.Count == 0)
                            {
                                // Resetting inside the lock means an Enqueue that follows is sure
                                // to start a new timer, and no item is left without one.
                                System.Threading.Interlocked.Exchange(ref _running, 0);
                                break;
                            }
                            var entry = _queue.Peek();
                            item = entry.item;
                            // TickCount subtraction stays correct across the int wrap-around,
                            // because only the difference is used.
                            wait = entry.time + TimeoutMilliseconds - Environment.TickCount;
                            // The head is not yet due, so the outer loop sleeps for its remaining
                            // time before checking again.
                            if (wait > 0) break;
                            _queue.Dequeue();
                        }
                        // The callback runs outside the lock, so it may enqueue again without
                        // deadlocking.
                        OnTimeout?.Invoke(item);
                    }
                }
                catch
                {
                    // Cancellation, or an exception from OnTimeout, lands here. The remaining
                    // items are dropped without a callback, and a later Enqueue starts a fresh
                    // timer.
                    lock (_queue)
                    {
                        System.Threading.Interlocked.Exchange(ref _running, 0);
                        _queue.Clear();
                    }
                    break;
                }
            }
        }
    }
}
