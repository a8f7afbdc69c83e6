/*
 * Settable metadata for a stored file: name, URL, size, timestamps, optional expiry, an encryption
 * flag and a SHA-256 hash string.
 */
using System;

namespace Dratavo.IoT.NetStandardCommon.FileStoreModels
{

    public interface IFileStoreView
    {
        string Name { get; set; }
        string Url { get; set; }
        long Size { get; set; }
        DateTimeOffset LastModified { get; set; }
        DateTimeOffset? ExpiryDate { get; set; }
        bool Expired { get; set; }
        bool Encrypted { get; set; }
        string Sha256Hash { get; set; }
    }
}
