using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// One stored file: a row of the FileMetadata table (the installer's migration writes the same
    /// columns). AutoMapper pairs it with FileStoreEntry by member name.
    /// </summary>
    public class FileMetadata
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string FolderPath { get; set; }
        public string Token { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public bool? UserVisible { get; set; }
        public bool Encrypted { get; set; }
        public string Sha256Hash { get; set; }
        public DateTimeOffset? RemovalDate { get; set; }
        public bool IsRemoved { get; set; }
        public string Description { get; set; }
        public bool RemovalAllowedFromFS { get; set; }
    }
}
