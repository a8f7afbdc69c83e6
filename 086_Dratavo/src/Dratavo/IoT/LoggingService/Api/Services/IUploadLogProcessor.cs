/*
 * Contract for consuming one uploaded log file from a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Api.Services
{
    public interface IUploadLogProcessor
    {
        Task ProcessAsync(Stream inputStream);
    }
}
