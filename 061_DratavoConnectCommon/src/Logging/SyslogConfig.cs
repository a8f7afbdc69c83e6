/*
 * Carries syslog settings that System.Text.Json reads or writes, with each property bound to the
 * camelCase name in its attribute.
 */
namespace Dratavo.Connect.Common.Logging;

using System.Text.Json.Serialization;

public class SyslogConfig
{
    /// <summary>
    /// Lets the serializer create the object before it sets the properties.
    /// </summary>
    public SyslogConfig()
    {
    }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("syslogProtocol")]
    public SyslogProtocol SyslogProtocol { get; set; }

    [JsonPropertyName("serverAddress")]
    public string ServerAddress { get; set; }

    [JsonPropertyName("serverPort")]
    public int ServerPort { get; set; }

    [JsonPropertyName("syslogMessageFormat")]
    public SyslogMessageFormat SyslogMessageFormat { get; set; }

    [JsonPropertyName("messageTemplate")]
    public string MessageTemplate { get; set; }
}
