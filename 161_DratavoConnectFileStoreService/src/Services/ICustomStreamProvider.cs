/*
 * Describes an incoming file by its name, its overwrite and encryption flags, and a content stream
 * that is opened asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Connect.FileStoreService.Services;

public interface ICustomStreamProvider
{
    string FileName { get; }
    bool   Overwrite { get; }
    bool   Encrypt { get; }
    Task<Stream> ReadStreamAsync();
}
