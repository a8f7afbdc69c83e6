/*
 * Certificate kinds, serialized to JSON as their names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum CertificateType { CLIENT, CA, SELFSIGNED }
}
