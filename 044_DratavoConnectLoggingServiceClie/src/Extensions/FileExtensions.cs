using System.IO;

namespace Dratavo.Connect.Common.Extensions;

public static class FileExtensions
{
    private const int DefaultBufferSize = 4096;

    /// <summary>
    /// Opens a FileStream for async reading.
    /// </summary>
    /// <param name="path">The file path to open</param>
    /// <returns>FileStream opened for async reading</returns>
    public static FileStream OpenAsyncRead(this string path)
        => new(
            path: path,
            mode: FileMode.Open,
            access: FileAccess.Read,
            share: FileShare.Read,
            bufferSize: DefaultBufferSize,
            useAsync: true);
}
