namespace Dratavo.Utilities.Extensions
{
    using System.IO;

    /// <summary>
    /// Reads the rest of a stream into a byte array.
    /// </summary>
    public static class StreamExtensions
    {
        public static byte[] ToArray(this Stream stream)
        {
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
