/*
 * Describes one stored file and works out where it lives on disk. Location picks the on-disk name:
 * Name when UsesFileNameAsId is set, otherwise the token-based name from FileSystemNameFromToken.
 * It places that name under the given root, with FolderPath between them when FolderPath is
 * non-empty.
 */
using System;
using System.IO;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    public class FileStoreEntry
    {
        public string Name { get; set; } = null!;
        public string FolderPath { get; set; } = null!;
        public string Token { get; set; } = null!;
        public long Size { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public bool? UserVisible { get; set; }
        public bool Encrypted { get; set; }
        public string? Sha256Hash { get; set; }
        public DateTimeOffset? RemovalDate { get; set; }
        public bool IsRemoved { get; set; }
        public string Extension { get; set; } = null!;
        public string? Description { get; set; }

        public bool UsesFileNameAsId { get; set; }

        public bool RemovalAllowedFromFS { get; set; }

        public CertificateFileCheckResult IsX509CertificateData { get; set; }


        /// <summary>
        /// A null or empty FolderPath gives the root combined with the file name only. A null
        /// rootPath makes Path.Combine throw ArgumentNullException.
        /// </summary>
        public string Location(string rootPath)
        {
            var filename = UsesFileNameAsId ? this.Name : this.FileSystemNameFromToken();

            if (string.IsNullOrEmpty(this.FolderPath))
            {
                return Path.Combine(rootPath, filename);
            }

            return Path.Combine(rootPath, this.FolderPath, filename);
        }

        public string FileSystemNameFromToken()
        {
            // A null, empty or whitespace-only Extension leaves the bare Token as the name.
            // Otherwise Token and Extension are joined with the single separator character built
            // just below.
            if (!string.IsNullOrWhiteSpace(this.Extension))
            {
                var unit = (char)46;
                return string.Join(unit, [this.Token, this.Extension]);
            }

            return this.Token;
        }
    }
}
