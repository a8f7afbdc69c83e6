/*
 * Presents syslog settings to the web layer, copying each field one to one from the logging
 * config.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

using Dratavo.Connect.Common.Logging;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class SyslogConfigView
{
  /// <summary>
  /// Parameterless so serializers can build the view and fill it from JSON.
  /// </summary>
  public SyslogConfigView()
  {
  }

  /// <summary>
  /// Copies six fields as they are; the address and port are not checked here.
  /// </summary>
  public SyslogConfigView(SyslogConfig syslogConfig)
  {
    this.Enabled = syslogConfig.Enabled;
    this.SyslogProtocol = syslogConfig.SyslogProtocol;
    this.ServerAddress = syslogConfig.ServerAddress;
    this.ServerPort = syslogConfig.ServerPort;
    this.SyslogMessageFormat = syslogConfig.SyslogMessageFormat;
    this.MessageTemplate = syslogConfig.MessageTemplate;
  }

  [JsonProperty("enabled")]
  [JsonPropertyName("enabled")]
  public bool Enabled { get; set; }

  [JsonProperty("syslogProtocol")]
  [JsonPropertyName("syslogProtocol")]
  public SyslogProtocol SyslogProtocol { get; set; }

  [JsonProperty("serverAddress")]
  [JsonPropertyName("serverAddress")]
  public string ServerAddress { get; set; }

  /// <summary>
  /// A plain int with no range check, so 0 results when it is omitted from JSON.
  /// </summary>
  [JsonProperty("serverPort")]
  [JsonPropertyName("serverPort")]
  public int ServerPort { get; set; }

  [JsonProperty("syslogMessageFormat")]
  [JsonPropertyName("syslogMessageFormat")]
  public SyslogMessageFormat SyslogMessageFormat { get; set; }

  /// <summary>
  /// Passed through as text; this view does not parse or check the template.
  /// </summary>
  [JsonProperty("messageTemplate")]
  [JsonPropertyName("messageTemplate")]
  public string MessageTemplate { get; set; }
}
