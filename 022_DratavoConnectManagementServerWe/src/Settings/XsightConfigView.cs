/*
 * Presents a reporting integration's settings to the web layer. Secrets are wrapped in SecretView
 * instead of being exposed as raw strings, and an uploaded certificate travels apart from its
 * stored file name.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class XsightConfigView
{
  public XsightConfigView()
  {
  }

  /// <summary>
  /// Copies plain fields directly and wraps the password and client secret in new SecretView
  /// objects. CertificateFile is not set here.
  /// </summary>
  public XsightConfigView(XsightConfig xsightConfig)
  {
    this.Url = xsightConfig.Url;
    this.Enabled = xsightConfig.Enabled;
    this.UserName = xsightConfig.UserName;
    this.ClientId = xsightConfig.ClientId;
    this.Password = new SecretView(xsightConfig.Password);
    this.ClientSecret = new SecretView(xsightConfig.ClientSecret);
    this.CertificateFileName = xsightConfig.CertificateFileName;
    this.ReporterPublicGuid = xsightConfig.ReporterPublicGuid;
    this.GroupId = xsightConfig.GroupId;
  }

  [JsonProperty("url")]
  [JsonPropertyName("url")]
  public string Url { get; set; }

  [JsonProperty("enabled")]
  [JsonPropertyName("enabled")]
  public bool Enabled { get; set; }

  [JsonProperty("userName")]
  [JsonPropertyName("userName")]
  public string UserName { get; set; }

  /// <summary>
  /// A SecretView rather than a string, so the password's JSON shape follows that type.
  /// </summary>
  [JsonProperty("password")]
  [JsonPropertyName("password")]
  public SecretView Password { get; set; }

  [JsonProperty("clientId")]
  [JsonPropertyName("clientId")]
  public string ClientId { get; set; }

  [JsonProperty("clientSecret")]
  [JsonPropertyName("clientSecret")]
  public SecretView ClientSecret { get; set; }

  /// <summary>
  /// Meant to be filled from request data; the mapping constructor leaves it null.
  /// </summary>
  [JsonProperty("certificateFile")]
  [JsonPropertyName("certificateFile")]
  public FileView CertificateFile { get; set; }

  /// <summary>
  /// Holds the stored certificate's file name, which the mapping constructor copies from the
  /// config.
  /// </summary>
  [JsonProperty("certificateFileName")]
  [JsonPropertyName("certificateFileName")]
  public string CertificateFileName { get; set; }
  
  [JsonProperty("reporterPublicGuid")]
  [JsonPropertyName("reporterPublicGuid")]
  public string ReporterPublicGuid { get; set; }

  /// <summary>
  /// Nullable, so an unset group stays distinct from group 0.
  /// </summary>
  [JsonProperty("groupId")]
  [JsonPropertyName("groupId")]
  public int? GroupId { get; set; }
}
