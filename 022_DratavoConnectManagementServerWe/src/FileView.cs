/*
 * Carries a file as base64 text with its name, content type, byte size and base64 SHA-256 digest.
 * The content constructor derives the size and the digest itself. A view received as JSON is
 * checked by Validate, which decodes the content and compares both values again.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class FileView
    {
        public FileView()
        {
        }

        /// <summary>
        /// Malformed base64 makes FromBase64String throw, so no view is built from bad content.
        /// Size counts decoded bytes: "AQID" decodes to 3 bytes, so Size is 3, not 4.
        /// </summary>
        public FileView(string fileName, string fileContentBase64, string contentType)
        {
            var content = Convert.FromBase64String(fileContentBase64);

            string hash;
            using (var sha = new SHA256Managed())
            {
                hash = Convert.ToBase64String(sha.ComputeHash(content, 0, content.Length));
            }

            Content = fileContentBase64;
            ContentType = contentType;
            Name = fileName;
            Sha256 = hash;
            Size = content.Length;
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
        /// Checks run in order and throw ArgumentException at the first failure. Empty content
        /// fails the Content check before Size is looked at, and a Size below 1 is rejected.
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

            var data = Convert.FromBase64String(Content);
            if (data.Length != Size)
            {
                throw new ArgumentException("Computed size does not match the supplied size.");
            }

            using var sha = new SHA256Managed();
            var hash = Convert.ToBase64String(sha.ComputeHash(data, 0, data.Length));

            // Ordinal comparison of base64 strings, so the supplied hash must be the base64 form
            // of the digest, as the constructor makes it, not hex.
            if (Sha256 != hash)
            {
                throw new ArgumentException("Computed hash does not match the supplied hash");
            }
        }
        
        public byte[] ContentFromBase64ToBytes()
        {
            return Convert.FromBase64String(Content);
        }

        /// <summary>
        /// Decodes with Encoding.UTF8, which replaces invalid byte sequences with U+FFFD instead of
        /// throwing.
        /// </summary>
        public string ContentFromBase64ToUtf8String()
        {
            var bytes = ContentFromBase64ToBytes();
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
