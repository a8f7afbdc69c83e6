/*
 * Compresses buffered logs into a file and returns a path string.
 */
namespace Dratavo.IoT.LoggingService.Client.Buffer;

public interface ILogFileCompressor
{
    string CompressIntoFile();
}
