namespace Dratavo.HelpDesk.Framework.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// A write stream over another that takes at most a given number of bytes; a write beyond it throws an IOException.
    /// </summary>
    public class TruncatingStream : Stream
    {
        private readonly Stream inner;
        private readonly long maxLength;

        public TruncatingStream(Stream inner, long maxLength)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            this.maxLength = maxLength;
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => inner.Length;

        public override long Position { get => inner.Position; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The check uses the inner stream's position, so bytes already in inner count toward
            // the limit. Example: with a limit of 100 at position 90, a 20-byte write throws and
            // none of it is written.
            if (inner.Position + count > maxLength)
            {
                throw new IOException("The stream is limited to " + maxLength + " bytes.");
            }

            inner.Write(buffer, offset, count);
        }

        public override void Flush() => inner.Flush();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This stream owns inner, so disposing it disposes inner.
                inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
