/*
 * Lists the choices an agent can depend on as two id-to-name maps, one for certificate authority
 * templates and one for LDAP configurations.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

public class CloudLinkAgentDependencyView
{
  /// <summary>
  /// Keys are numeric ids and values are names, so a JSON object's keys must parse as integers.
  /// </summary>
  [JsonProperty("certificateAuthorityTemplates")]
  [JsonPropertyName("certificateAuthorityTemplates")]
  public Dictionary<int, string> CertificateAuthorityTemplates { get; set; }

  [JsonProperty("ldapConfigurations")]
  [JsonPropertyName("ldapConfigurations")]
  public Dictionary<int, string> LdapConfigurations { get; set; }
}
