/*
 * Carries one upload's name, stream and flags; File defaults to Stream.Null and Description to an
 * empty string.
 */
using System.IO;


namespace Dratavo.IoT.FileStoreService.Services
{
    internal class FileProviderDto : IFileProvider
    {
        public string? FileName { get; set; }
        public bool Overwrite { get; set; }
        public bool Encrypt { get; set; }
        public Stream File { get; set; } = Stream.Null;
        public string? Description { get; set; } = string.Empty;
    }
}
