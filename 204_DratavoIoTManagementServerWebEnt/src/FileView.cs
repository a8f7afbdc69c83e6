/*
 * Carries a file as Base64 text together with its name, content type, byte size and Base64-encoded
 * SHA-256 hash. The three-argument constructor derives the size and hash from the content.
 * Validate re-derives both on an instance built any other way, such as by deserialization, and
 * rejects any mismatch. ContentFromBase64ToBytes decodes the content again on each call.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;
public class FileView
{
    public FileView()
    {
    }

    public FileView(string fileName, string fileContentBase64, string contentType)
    {
        // Null input throws ArgumentNullException and text that is not valid Base64 throws
        // FormatException, before any property is set.
        var fileBytes = Convert.FromBase64String(fileContentBase64);

        string computedSha256Base64;

        using (var shaAlgo = new SHA256Managed())
        {
            var hashBytes = shaAlgo.ComputeHash(fileBytes, 0, fileBytes.Length);
            computedSha256Base64 = Convert.ToBase64String(hashBytes);
        }

        Content = fileContentBase64;
        ContentType = contentType;
        Name = fileName;
        Sha256 = computedSha256Base64;
        // Size counts decoded bytes, not Base64 characters; "AAAA" decodes to 3 bytes, so Size is
        // 3.
        Size = fileBytes.Length;
    }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public string ContentType { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("hash")]
    [JsonPropertyName("hash")]
    public string Sha256 { get; set; }

    [JsonProperty("content")]
    [JsonPropertyName("content")]
    public string Content { get; set; }

    [JsonProperty("size")]
    [JsonPropertyName("size")]
    public int Size { get; set; }

    /// <summary>
    /// Checks run from cheapest to costliest: required fields, positive size, decoded length, then
    /// hash. An empty file (Size 0) is therefore always rejected.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrEmpty(Name))
        {
            throw new ArgumentException("Argument Name is invalid.");
        }

        if (string.IsNullOrEmpty(Content))
        {
            throw new ArgumentException("Argument Content is invalid.");
        }

        if (string.IsNullOrEmpty(Sha256))
        {
            throw new ArgumentException("Argument Sha256 is invalid.");
        }

        if (Size < 1)
        {
            throw new ArgumentException("Argument Size is invalid.");
        }

        // Content that is not valid Base64 raises FormatException here instead of
        // ArgumentException.
        byte[] fileBytes = Convert.FromBase64String(Content);

        if (fileBytes.Length != Size)
        {
            throw new ArgumentException("Computed size does not match the supplied size.");
        }

        using var shaAlgo = new SHA256Managed();
        var hashBytes = shaAlgo.ComputeHash(fileBytes, 0, fileBytes.Length);
        string computedSha256Base64 = Convert.ToBase64String(hashBytes);

        // This is an exact string comparison of Base64 text, so the supplied hash must use the
        // standard alphabet and padding that Convert.ToBase64String produces.
        if (Sha256 != computedSha256Base64)
        {
            throw new ArgumentException("Computed hash does not match the supplied hash");
        }
    }

    public byte[] ContentFromBase64ToBytes()
    {
        return Convert.FromBase64String(Content);
    }
}
