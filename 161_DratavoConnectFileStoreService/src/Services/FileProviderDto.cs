/*
 * Plain data holder implementing IFileProvider. File starts as Stream.Null and Description as an
 * empty string, so neither starts null, while FileName starts unset.
 */
using System.IO;
using Dratavo.Connect.FileStoreService.Services.FileManagement;

namespace Dratavo.Connect.FileStoreService.Services
{
    internal class FileProviderDto : IFileProvider
    {
        public string FileName { get; set; }
        public bool Overwrite { get; set; }
        public bool Encrypt { get; set; }
        public Stream File { get; set; } = Stream.Null;
        public string Description { get; set; } = string.Empty;
    }
}
