using System.IO;

namespace Dratavo.TelnoNex.DataTypes
{
    /// <summary>
    /// Streams over received message bytes.
    /// </summary>
    internal static class MemoryStreamManager
    {
        /// <summary>
        /// A read-only stream over count bytes of buffer from offset; the bytes are not copied.
        /// </summary>
        public static MemoryStream Allocate(byte[] buffer, int offset, int count) => new MemoryStream(buffer, offset, count, false);
    }
}
