/*
 * Describes one upload: name, content stream, description, plus overwrite and encryption flags.
 */
namespace Dratavo.IoT.FileStoreService.Services
{
    public interface IFileProvider
    {
        string FileName { get; }
        bool Overwrite { get; }
        bool Encrypt { get; }
        Stream File { get; }
        string Description { get; }

    }
}
