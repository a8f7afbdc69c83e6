/*
 * Carries a certificate as base64 text with its type, protocol, file name, optional password and
 * thumbprints, and whether it comes from the trust store; the two enums are written and read by
 * name through NewtonsoftJsonStringEnumConverter.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateBase64Dto
    {
        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<CertificateType>))]
        public CertificateType CertificateType { get; set; }

        [DefaultValue(null)]
        public string? ContentBase64 { get; set; }

        public string FileName { get; set; } = null!;

        [DefaultValue(null)]
        public string? Password { get; set; }

        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<Protocol>))]
        public Protocol Protocol { get; set; }

        [DefaultValue(null)]
        public string? RootCertificateThumbprint { get; set; }

        [DefaultValue(null)]
        public string? Thumbprint { get; set; }

        [DefaultValue(false)]
        public bool IsFromTrustStore { get; set; } = false;
    }
}
