/*
 * Certificate purposes, read and written in JSON as their names through JsonStringEnumConverter.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum CertificatePurpose { WIRELESSLAN, WIREDLAN, SSLTLS, IPSEC, IEEE8021X }
}
