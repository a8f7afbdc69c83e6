/*
 * Writes files or streams as raw Deflate data and inflates Deflate data back. CompressFile opens
 * the source for CompressStreamIntoFile, which creates the target for CompressStreamIntoStream to
 * fill. The decompress methods wrap their input in a decompressing DeflateStream and either drain
 * it into a byte array or return it.
 */
using System.IO;
using System.IO.Compression;

namespace Dratavo.Connect.Common.Compression
{
    public class DeflateFileCompressor : IFileCompressor
    {
        public void CompressFile(string uncompressedFilename, string compressedFilename)
        {
            using FileStream uncompressedStream = new FileStream(uncompressedFilename, FileMode.Open, FileAccess.Read);

            CompressStreamIntoFile(uncompressedStream, compressedFilename);
        }

        public void CompressStreamIntoFile(Stream uncompressedStream, string compressedFilename)
        {
            // FileInfo.Create overwrites an existing file, so its old contents are lost.
            FileInfo compressedFileInfo = new FileInfo(compressedFilename);
            using FileStream compressedStream = compressedFileInfo.Create();

            CompressStreamIntoStream(uncompressedStream, compressedStream);
        }

        public byte[] DecompressBytesIntoBytes(byte[] data)
        {
            byte[] result = null;

            using (MemoryStream output = new MemoryStream())
            {
                using (MemoryStream dataStream = new MemoryStream(data))
                using (DeflateStream decompressionStream = new DeflateStream(dataStream, CompressionMode.Decompress))
                {
                    decompressionStream.CopyTo(output);
                }

                result = output.ToArray();
            }

            return result;
        }

        public byte[] DecompressStreamIntoBytes(Stream compressStream)
        {
            byte[] result = null;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Without leaveOpen, disposing this DeflateStream also closes the caller's stream.
                using (DeflateStream deflateStream = new DeflateStream(compressStream, CompressionMode.Decompress))
                {
                    deflateStream.CopyTo(memoryStream);
                }

                result = memoryStream.ToArray();
            }

            return result;
        }

        /// <summary>
        /// The caller owns the returned stream, and disposing it closes compressedStream too.
        /// </summary>
        public Stream DecompressStreamIntoStream(Stream compressedStream) => new DeflateStream(compressedStream, CompressionMode.Decompress);

        private void CompressStreamIntoStream(Stream uncompressedStream, Stream outputStream)
        {
            using DeflateStream compressionStream = new DeflateStream(outputStream, CompressionMode.Compress);

            // The final Deflate block is written when compressionStream is disposed at the end of
            // this method, which also closes outputStream.
            uncompressedStream.CopyTo(compressionStream);
        }
    }
}
