using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Comm
{
    /// <summary>
    /// Memory stream made of pages taken from an <see cref="IBufferManager"/>, so large messages
    /// need no large contiguous array. Pages go back to the manager on dispose.
    /// Shortening the length keeps the pages and their data, so a reader can limit the stream to
    /// one message and restore the original length afterwards.
    /// </summary>
    public sealed class PagedMemoryStream : Stream
    {
        private readonly IBufferManager manager;
        private readonly List<ArraySegment<byte>> pages = new List<ArraySegment<byte>>();
        private readonly int pageSize;
        private long length;
        private long dataEnd; // highest length ever held; bytes past it are not initialized
        private long position;
        private bool disposed;

        public PagedMemoryStream(IBufferManager manager)
        {
            this.manager = manager ?? throw new ArgumentNullException(nameof(manager));
            pageSize = manager.BufferSize;
        }

        public override bool CanRead => !disposed;
        public override bool CanSeek => !disposed;
        public override bool CanWrite => !disposed;
        public override long Length => length;

        public override long Position
        {
            get => position;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                position = value;
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Read(new Span<byte>(buffer, offset, count));
        }

        public override int Read(Span<byte> buffer)
        {
            int total = 0;
            while (buffer.Length > 0 && position < length)
            {
                var page = pages[(int)(position / pageSize)];
                int inPage = (int)(position % pageSize);
                int n = (int)Math.Min(Math.Min(pageSize - inPage, length - position), buffer.Length);
                new ReadOnlySpan<byte>(page.Array, page.Offset + inPage, n).CopyTo(buffer);
                buffer = buffer.Slice(n);
                position += n;
                total += n;
            }
            return total;
        }

        public override int ReadByte()
        {
            if (position >= length)
            {
                return -1;
            }
            var page = pages[(int)(position / pageSize)];
            return page.Array[page.Offset + (int)(position++ % pageSize)];
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Write(new ReadOnlySpan<byte>(buffer, offset, count));
        }

        public override void Write(ReadOnlySpan<byte> buffer)
        {
            if (position + buffer.Length > length)
            {
                SetLength(position + buffer.Length);
            }
            while (buffer.Length > 0)
            {
                var page = pages[(int)(position / pageSize)];
                int inPage = (int)(position % pageSize);
                int n = Math.Min(pageSize - inPage, buffer.Length);
                buffer.Slice(0, n).CopyTo(new Span<byte>(page.Array, page.Offset + inPage, n));
                buffer = buffer.Slice(n);
                position += n;
            }
        }

        public override void WriteByte(byte value)
        {
            Write(new ReadOnlySpan<byte>(new[] { value }));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Position = origin switch
            {
                SeekOrigin.Begin => offset,
                SeekOrigin.Current => position + offset,
                _ => length + offset
            };
            return position;
        }

        public override void SetLength(long value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
            while ((long)pages.Count * pageSize < value)
            {
                pages.Add(manager.Take());
            }
            if (value > dataEnd)
            {
                // newly exposed bytes read as zero, like a MemoryStream
                for (long p = dataEnd; p < value;)
                {
                    var page = pages[(int)(p / pageSize)];
                    int inPage = (int)(p % pageSize);
                    int n = (int)Math.Min(pageSize - inPage, value - p);
                    Array.Clear(page.Array, page.Offset + inPage, n);
                    p += n;
                }
                dataEnd = value;
            }
            length = value;
            if (position > length)
            {
                position = length;
            }
        }

        /// <summary>
        /// Returns the data of the page at the current position, from that position to the end of
        /// the page or of the stream; <paramref name="advance"/> moves the position past it.
        /// </summary>
        public ArraySegment<byte> GetCurrentBuffer(bool advance)
        {
            if (position >= length)
            {
                return new ArraySegment<byte>(Array.Empty<byte>());
            }
            var page = pages[(int)(position / pageSize)];
            int inPage = (int)(position % pageSize);
            int n = (int)Math.Min(pageSize - inPage, length - position);
            if (advance)
            {
                position += n;
            }
            return new ArraySegment<byte>(page.Array, page.Offset + inPage, n);
        }

        /// <summary>
        /// Gives the next piece of data from the current position and moves past it; false at the
        /// end of the stream.
        /// </summary>
        public bool GetBuffer(out byte[] buffer, out int offset, out int size)
        {
            var segment = GetCurrentBuffer(true);
            buffer = segment.Array;
            offset = segment.Offset;
            size = segment.Count;
            return size > 0;
        }

        /// <summary>
        /// Gives <paramref name="count"/> bytes at the current position as one segment when they lie
        /// in one page, and moves past them.
        /// </summary>
        public bool TryGetBuffer(int count, out ArraySegment<byte> buffer)
        {
            var current = GetCurrentBuffer(false);
            if (count < 0 || current.Count < count)
            {
                buffer = default;
                return false;
            }
            buffer = new ArraySegment<byte>(current.Array, current.Offset, count);
            position += count;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                foreach (var page in pages)
                {
                    manager.Return(page);
                }
                pages.Clear();
                length = dataEnd = position = 0;
            }
            base.Dispose(disposing);
        }
    }
}
