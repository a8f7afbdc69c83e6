/*
 * Carries a certificate as an in-memory stream with its type, file name and optional password;
 * CertificateType is serialized by name.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateStreamDto
    {
        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<CertificateType>))]
        public CertificateType CertificateType { get; set; }

        [DefaultValue(null)]
        public MemoryStream? Content { get; set; }

        public string FileName { get; set; } = null!;

        [DefaultValue(null)]
        public string? Password { get; set; }
    }
}
