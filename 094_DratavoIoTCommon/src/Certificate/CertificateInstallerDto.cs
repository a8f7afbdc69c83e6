/*
 * Describes a certificate to install: its file name, its own and root thumbprints, and the
 * certificate type, protocol, component and source it belongs to. The four enum properties are
 * read and written by name through NewtonsoftJsonStringEnumConverter, and the thumbprints default
 * to null.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateInstallerDto
    {
        public string FileName { get; set; } = null!;

        [DefaultValue(null)]
        public string? Thumbprint { get; set; }

        [DefaultValue(null)]
        public string? RootThumbprint { get; set; }

        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<CertificateType>))]
        public CertificateType CertificateType { get; set; }

        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<Protocol>))]
        public Protocol Protocol { get; set; }

        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<ComponentType>))]
        public ComponentType Component { get; set; }

        [JsonConverter(typeof(NewtonsoftJsonStringEnumConverter<CertificateSource>))]
        public CertificateSource CertificateSource { get; set; }
    }
}
