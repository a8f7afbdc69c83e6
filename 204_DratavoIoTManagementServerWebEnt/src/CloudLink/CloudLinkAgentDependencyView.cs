/*
 * Holds maps from integer id to string for the certificate authority templates and LDAP
 * configurations linked to a cloud link agent.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

public class CloudLinkAgentDependencyView
{
    /// <summary>
    /// In JSON the integer keys are written as strings, because object keys must be strings.
    /// </summary>
    [JsonProperty("certificateAuthorityTemplates")]
    [JsonPropertyName("certificateAuthorityTemplates")]
    public Dictionary<int, string>? CertificateAuthorityTemplates { get; set; }

    [JsonProperty("ldapConfigurations")]
    [JsonPropertyName("ldapConfigurations")]
    public Dictionary<int, string>? LdapConfigurations { get; set; }
}
