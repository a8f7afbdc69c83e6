/*
 * Compresses a file or a stream into a file, and decompresses bytes or streams back into bytes or
 * a stream.
 */
using System.IO;

namespace Dratavo.Connect.Common.Compression;

public interface IFileCompressor
{
	void CompressFile(string uncompressedFilename, string compressedFilename);
	void CompressStreamIntoFile(Stream uncompressedStream, string compressedFilename);
	byte[] DecompressBytesIntoBytes(byte[] data);
	byte[] DecompressStreamIntoBytes(Stream compressStream);
	Stream DecompressStreamIntoStream(Stream compressedStream);
}
