/*
 * Turns a stored file entry into a view object that serializes to JSON under camelCase names. Each
 * property carries both a Newtonsoft.Json and a System.Text.Json name attribute, so either
 * serializer produces the same keys. The parameterless constructor leaves every property at its
 * default, which deserializers can use. The full constructor copies the entry's fields, takes
 * visibility, encryption, purpose and extension from the caller, and builds the download Url
 * through BuildUrl. Version, Content and ContentTransferEncoding are not set by either constructor
 * and keep their defaults until assigned.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels;

public class FileStoreView: IFileStoreView
{
    public FileStoreView()
    {
    }
    
    /// <summary>
    /// fileStoreEntry must not be null because its members are read directly. Name and Token are
    /// copied unchanged, while Url is built from escaped forms of them.
    /// </summary>
    public FileStoreView(FileStoreEntry fileStoreEntry, string baseUrlDownload, bool userVisible, bool encrypted, FileStoreFilePurpose filePurpose, string? extension)
    {
        Name = fileStoreEntry.Name;
        Token = fileStoreEntry.Token;
        // Url is computed once here, so later changes to Name, Token or the entry do not update
        // it.
        Url = BuildUrl(baseUrlDownload, fileStoreEntry);
        Size = fileStoreEntry.Size;
        LastModified = fileStoreEntry.LastModified;
        IsRemoved = fileStoreEntry.IsRemoved;
        UserVisible = userVisible;
        Encrypted = encrypted;
        Sha256Hash = fileStoreEntry.Sha256Hash;
        RemovalDate = fileStoreEntry.RemovalDate;
        FilePurpose = filePurpose;
        Extension = extension;
        Description = fileStoreEntry.Description;
        IsX509CertificateData = fileStoreEntry.IsX509CertificateData;
    }
    
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("token")]
    [JsonPropertyName("token")]
    public string Token { get; set; }

    [JsonProperty("url")]
    [JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonProperty("size")]
    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonProperty("lastModified")]
    [JsonPropertyName("lastModified")]
    public DateTimeOffset LastModified { get; set; }

    [JsonProperty("isRemoved")]
    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; }

    [JsonProperty("userVisible")]
    [JsonPropertyName("userVisible")]
    public bool UserVisible { get; set; }

    [JsonProperty("encrypted")]
    [JsonPropertyName("encrypted")]
    public bool Encrypted { get; set; }

    [JsonProperty("sha256Hash")]
    [JsonPropertyName("sha256Hash")]
    public string? Sha256Hash { get; set; }

    [JsonProperty("removalDate")]
    [JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }

    [JsonProperty("filePurpose")]
    [JsonPropertyName("filePurpose")]
    public FileStoreFilePurpose FilePurpose { get; set; }
    
    [JsonProperty("extension")]
    [JsonPropertyName("extension")]
    public string? Extension { get; set; }
    
    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string? Description { get; set;  }

    [JsonProperty("version")]
    [JsonPropertyName("version")]
    public string? Version { get; set; }
    
    [JsonProperty("content")]
    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonProperty("contentTransferEncoding")]
    [JsonPropertyName("contentTransferEncoding")]
    public ContentTransfer ContentTransferEncoding { get; set; }

    [JsonProperty("isX509CertificateData")]
    [JsonPropertyName("isX509CertificateData")]
    public CertificateFileCheckResult IsX509CertificateData  { get; set; }

    /// <summary>
    /// Uses System.Text.Json, so the JsonPropertyName attributes set the keys and the Newtonsoft
    /// attributes have no effect here.
    /// </summary>
    public JsonObject ToJsonObject() => System.Text.Json.JsonSerializer.SerializeToNode(this)!.AsObject();
    
    public string ToJson() => ToJsonObject().ToJsonString();
    
    /// <summary>
    /// By the final Replace, only the Token can still hold a DirectorySeparatorChar, because the
    /// folder and name parts are already percent-escaped. On Windows a '\' in Token becomes '/',
    /// and on Unix-like systems the Replace does nothing.
    /// </summary>
    private static string BuildUrl(string baseUrlDownload, FileStoreEntry fileStoreEntry)
    {
        // FolderPath is escaped per folder, keeping its separators as '/' path breaks; Name is
        // escaped as a whole segment. Token is not escaped. Null or empty parts are dropped, so
        // no "//" appears. Example: base "dl", token "abc", folder "a b", name "f.txt" gives
        // "dl/abc/a%20b/f.txt".
        var escaped = new[] { fileStoreEntry.Token, string.Join("/", (fileStoreEntry.FolderPath ?? string.Empty).Split(new[] { '/', Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString)), Uri.EscapeDataString(fileStoreEntry.Name ?? string.Empty) }
            .Where(x => !String.IsNullOrEmpty(x))
            .Select(x => x.Replace(Path.DirectorySeparatorChar, '/'));
        
        // The base is joined unchanged ahead of the escaped parts, with one '/' placed between
        // each pair.
        return string.Join("/", new[] { baseUrlDownload }.Concat(escaped));
    }
}
