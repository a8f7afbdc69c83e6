/*
 * Consumes one uploaded log stream, such as the body of a multipart section.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Connect.LoggingService.Api.Services;

public interface IUploadLogProcessor
{
    Task ProcessAsync(Stream inputStream);
}
