/*
 * Converts between a string and a zip archive held in a stream.
 */
namespace Dratavo.Connect.Common.Compression;

using System.IO.Compression;
using Dratavo.Connect.Common.Extensions;

public static class Compression
{
    public static Stream ZipStringToStream(this string textToZip, string fileName)
    {
        var resultStream =  new MemoryStream();
        // Disposing the archive writes the zip's directory; leaveOpen keeps the stream usable
        // afterwards, and it is returned positioned at its end.
        using (var zip = new ZipArchive(resultStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            using var writer = new StreamWriter(zip.CreateEntry(fileName).Open());
            writer.Write(textToZip);
        }

        return resultStream;
    }

    public static string? UnZipStreamToString(Stream stream)
    {
        string? fileContent = null;

        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
        // Every entry is read but only the last one's text is returned; with no entries, null.
        foreach (var entry in zip.Entries)
        {
            fileContent = zip.ReadZipEntryAsStringAsync(entry.Name).Result;
        }

        return fileContent;
    }
}
