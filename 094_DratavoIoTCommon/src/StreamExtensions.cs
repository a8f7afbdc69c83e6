/*
 * Stream helpers that turn a stream into a byte array, dispose every stream held in a dictionary,
 * and pack a stream's content into a one-entry zip archive. A MemoryStream is read directly with
 * ToArray; any other stream is copied into a new MemoryStream first.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// To the array asynchronous.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public static async Task<byte[]> ToArrayAsync(this Stream stream)
        {
            if (stream is MemoryStream memStream)
                return memStream.ToArray();

            // The buffer is pre-sized from Length, so the source stream must be able to report its
            // length.
            using (var memoryStream = new MemoryStream((int)stream.Length))
            {
                await stream.CopyToAsync(memoryStream)
                    .ConfigureAwait(false);

                // Rewinds the source after copying so it can be read again, which needs a seekable
                // stream.
                stream.Position = 0;
                return memoryStream.ToArray();
            }
        }

        public static async Task<byte[]> ToArraySafeAsync(this Stream stream)
        {
            if (stream is MemoryStream memStream)
                return memStream.ToArray();

            // No capacity is taken from Length, so streams of unknown length also work here, and
            // the source is left at its end.
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream)
                    .ConfigureAwait(false);

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Disposes the streams.
        /// </summary>
        /// <param name="fileStreams">The file streams.</param>
        public static void DisposeStreams(Dictionary<string, Stream> fileStreams)
        {
            foreach (var valuePair in fileStreams)
            {
                valuePair.Value.Dispose();
            }

            // Clearing after disposal keeps the disposed streams out of later lookups.
            fileStreams.Clear();
        }

        /// <summary>
        /// Compresses the stream into a zip archive with a single entry.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static Stream Compress(Stream stream, string fileName)
        {
            MemoryStream zippedContent = new MemoryStream();
            // leaveOpen is true, so disposing the archive writes out the zip without closing
            // zippedContent.
            using (ZipArchive archive = new ZipArchive(zippedContent, ZipArchiveMode.Create, true))
            {
                var zipEntry = archive.CreateEntry(fileName, CompressionLevel.Optimal);
                using (Stream entryStream = zipEntry.Open())
                {
                    // Copying starts at the source's current position.
                    stream.CopyTo(entryStream);
                }
            }
            // The returned stream's Position is at its end, so a reader must rewind it first.
            return zippedContent;
        }
    }
}
