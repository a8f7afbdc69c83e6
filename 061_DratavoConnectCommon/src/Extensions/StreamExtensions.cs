using System.Text;
using Microsoft.IO;

namespace Dratavo.Connect.Common.Extensions;

/// <summary>
/// Extension methods to work with Streams
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Convert stream to byte array
    /// </summary>
    /// <param name="stream">input stream</param>
    /// <returns>Byte Array</returns>
    public static async Task<byte[]> ToArrayAsync(this Stream stream)
    {
        if (stream is MemoryStream m)
        {
            //Improved performance by only using MemoryStream method ``ToArray`` if stream is a MemoryStream
            return m.ToArray();
        }

        // Length presizes the buffer, so the stream must be seekable, and copying starts at the
        // current position.
        using var memoryStream = new MemoryStream((int)stream.Length);

        await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
        // Position is rewound only after copying, so the caller can read the source again from the
        // start.
        stream.Position = 0;
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Convert stream to byte array.
    /// Safer if used within parallel.foreach (procedural foreach loop)
    /// As it disposes the memory stream contructor at the end of the method
    /// </summary>
    /// <param name="stream">input stream</param>
    /// <returns>Byte Array</returns>
    public static async Task<byte[]> ToArraySafeAsync(this Stream stream)
    {
        if (stream is MemoryStream m)
        {
            //Improved performance by only using MemoryStream method ``ToArray`` if stream is a MemoryStream
            return m.ToArray();
        }

        // No Length or Position is used, so this works on non-seekable streams and leaves the
        // source at its end.
        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Disposes all streams in collection and clears it
    /// </summary>
    /// <param name="fileStreams">Streams to dispose</param>
    public static void DisposeStreams(Dictionary<string, Stream> fileStreams)
    {
        foreach (var fileStream in fileStreams)
        {
            // Each stream is disposed before the dictionary is emptied, so the caller must not use
            // them afterwards.
            fileStream.Value.Dispose();
        }

        fileStreams.Clear();
    }

    /// <summary>
    /// Compress the stream.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static Stream Compress(Stream stream, string fileName)
    {
        var outputStream = new MemoryStream();
        // leaveOpen keeps outputStream usable after the archive is disposed, which writes the zip
        // directory.
        using (var zip = new System.IO.Compression.ZipArchive(outputStream,
                   System.IO.Compression.ZipArchiveMode.Create, true))
        using (var eZipEntryStream = zip.CreateEntry(fileName, System.IO.Compression.CompressionLevel.Optimal)
                   .Open())
        {
            stream.CopyTo(eZipEntryStream);
        }

        // The returned stream is positioned at its end, so callers must rewind before reading.
        return outputStream;
    }

    /// <summary>
    /// Convert stream to byte array
    /// </summary>
    /// <param name="stream">input stream</param>
    /// <returns>Byte Array</returns>
    public static byte[] ToArray(this Stream stream)
    {

        if (stream is MemoryStream m)
        {
            //Improved performance by only using MemoryStream method ``ToArray`` if stream is a MemoryStream
            return m.ToArray();
        }

        using var memoryStream = new MemoryStream((int)stream.Length);
        stream.CopyTo(memoryStream);
        stream.Position = 0;
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Convert stream to string content
    /// </summary>
    /// <param name="stream">input stream</param>
    /// <returns>String content</returns>
    public static string WriteToString(this Stream stream)
    {

        if (stream is RecyclableMemoryStream rms)
        {
            // Reads the pooled buffers directly without copying them into one array first.
            return Encoding.UTF8.GetString(rms.GetReadOnlySequence());
        }

        return Encoding.UTF8.GetString(ToArray(stream));
    }
}
