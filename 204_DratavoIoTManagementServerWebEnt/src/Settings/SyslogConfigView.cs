/*
 * Copies the shared syslog settings into a JSON view: on/off flag, transport protocol, server
 * address and port, message format and template. There is no conversion back to the model.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.IoT.Common.Logging.SyslogConfig;

namespace Dratavo.IoT.ManagementServer.WebEntities.Settings;

public class SyslogConfigView
{
    public SyslogConfigView()
    {
    }

    public SyslogConfigView(ConfigModel syslogConfig)
    {
        Enabled = syslogConfig.Enabled;
        SyslogProtocol = syslogConfig.SyslogProtocol;
        ServerAddress = syslogConfig.ServerAddress;
        ServerPort = syslogConfig.ServerPort;
        SyslogMessageFormat = syslogConfig.SyslogMessageFormat;
        MessageTemplate = syslogConfig.MessageTemplate;
    }

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Neither this nor SyslogMessageFormat has a converter attribute, so whether the enums travel
    /// as numbers or names depends on the serializer settings in use.
    /// </summary>
    [JsonProperty("syslogProtocol"), JsonPropertyName("syslogProtocol")]
    public Common.Logging.SyslogProtocol SyslogProtocol { get; set; }

    [JsonProperty("serverAddress"), JsonPropertyName("serverAddress")]
    public string? ServerAddress { get; set; }

    /// <summary>
    /// Copied as any int; no range is applied here.
    /// </summary>
    [JsonProperty("serverPort"), JsonPropertyName("serverPort")]
    public int ServerPort { get; set; }

    [JsonProperty("syslogMessageFormat"), JsonPropertyName("syslogMessageFormat")]
    public Common.Logging.SyslogMessageFormat SyslogMessageFormat { get; set; }

    [JsonProperty("messageTemplate"), JsonPropertyName("messageTemplate")]
    public string? MessageTemplate { get; set; }
}
