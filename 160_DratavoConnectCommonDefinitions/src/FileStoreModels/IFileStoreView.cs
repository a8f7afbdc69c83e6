/*
 * Describes a stored file's settable metadata: name, token, URL, size, modification time, removal
 * flag and optional removal date, encryption flag, SHA-256 hash text, purpose, extension,
 * description and certificate check result.
 */
namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
  using System;

  public interface IFileStoreView
  {
    string Name { get; set; }

    string Token { get; set; }

    string Url { get; set; }

    long Size { get; set; }

    DateTimeOffset LastModified { get; set; }

    bool IsRemoved { get; set; }

    bool Encrypted { get; set; }

    string Sha256Hash { get; set; }

    DateTimeOffset? RemovalDate { get; set; }

    FileStoreFilePurpose FilePurpose { get; set; }

    string Extension { get; set; }

    string Description { get; set; }

    CertificateFileCheckResult IsX509CertificateData { get; set; }
  }
}
