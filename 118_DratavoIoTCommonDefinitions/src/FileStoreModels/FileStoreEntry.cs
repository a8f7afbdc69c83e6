/*
 * Holds the full record of a stored file and works out where it sits on disk, combining a root
 * path, an optional folder and a file name that is either the stored name or the token with its
 * extension.
 */
using System.IO;

namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

/// <summary>
/// Internal place for full information about file. 
/// </summary>
public class FileStoreEntry
{
    public string Name { get; set; }
    public string FolderPath { get; set; }
    public string Token { get; set; }
    public long Size { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public bool? UserVisible { get; set; }
    public bool Encrypted { get; set; }
    public string Sha256Hash { get; set; }
    public DateTimeOffset? RemovalDate { get; set; }
    public bool IsRemoved { get; set; }
    public string Extension { get; set; }
    public string Description { get; set; }
    public bool UsesFileNameAsId { get; set; }
    public bool RemovalAllowedFromFS { get; set; }
    public CertificateFileCheckResult IsX509CertificateData { get; set; }

    /// <summary>
    /// With root "/data", FolderPath "a", token "t" and extension "bin", Path.Combine gives
    /// "/data/a/t.bin" on Unix-style paths; a null or empty FolderPath drops the middle segment.
    /// </summary>
    public string Location(string rootPath)
    {
        var filename = UsesFileNameAsId ? Name : FileSystemNameFromToken();
        return string.IsNullOrEmpty(FolderPath) ? Path.Combine(rootPath, filename) : Path.Combine(rootPath, FolderPath, filename);
    }

    /// <summary>
    /// A whitespace-only extension counts as none, giving the bare token; an extension stored with
    /// a leading dot produces two dots, e.g. "t..bin".
    /// </summary>
    public string FileSystemNameFromToken() => string.IsNullOrWhiteSpace(Extension) ? Token : string.Join('.', Token, Extension);
}
