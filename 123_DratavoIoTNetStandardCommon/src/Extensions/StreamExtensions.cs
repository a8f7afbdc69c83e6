/*
 * Copies a stream's contents into a new byte array, either synchronously or asynchronously. A
 * MemoryStream returns its own ToArray copy; any other stream is copied and then rewound to
 * position 0.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Extensions
{
    public static class StreamExtensions
    {
        public static async Task<byte[]> ToArrayAsync(this Stream stream)
        {
            if (stream is MemoryStream)
            {
                return stream.ToArray();
            }

            // Requires a stream that reports Length and can seek. The copy starts at the current
            // position.
            using (var ms = new MemoryStream((int)stream.Length))
            {
                await stream.CopyToAsync(ms).ConfigureAwait(false);
                stream.Position = 0;
                return ms.ToArray();
            }
        }

        public static byte[] ToArray(this Stream stream)
        {
            if (stream is MemoryStream)
                return ((MemoryStream)stream).ToArray();
            using (MemoryStream memoryStream = new MemoryStream((int)stream.Length))
            {
                stream.CopyTo((Stream)memoryStream);
                stream.Position = 0L;
                return memoryStream.ToArray();
            }
        }
    }
}
