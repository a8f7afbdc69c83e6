/*
 * Contract for compressing a file or stream into a file, and for decompressing bytes or a stream
 * into bytes or a readable stream.
 */
using System.IO;

namespace Dratavo.IoT.LoggingService.Utilities.Compression
{
    public interface IFileCompressor
    {
        void CompressFile(string uncompressedFilename, string compressedFilename);

        void CompressStreamIntoFile(Stream uncompressedStream, string compressedFilename);

        byte[] DecompressBytesIntoBytes(byte[] data);

        byte[] DecompressStreamIntoBytes(Stream compressStream);

        Stream DecompressStreamIntoStream(Stream compressedStream);
    }
}
