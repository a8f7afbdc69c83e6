using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Settings;

public class LoggingConfigView
{
    public LoggingConfigView()
    {
    }

    public LoggingConfigView(LoggingConfig loggingConfig)
    {
        SystemLoggingLevel = loggingConfig.SystemLoggingLevel;
    }

    [JsonProperty("systemLoggingLevel")]
    [JsonPropertyName("systemLoggingLevel")]
    public LoggingLevels SystemLoggingLevel { get; set; }
}
