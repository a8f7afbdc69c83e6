/*
 * Wraps the system logging level for web JSON, copying it from the stored logging config.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class LoggingConfigView
{
    public LoggingConfigView()
    {
    }

    public LoggingConfigView(LoggingConfig loggingConfig)
    {
        // The enum value is copied as is; its JSON form follows the serializer's settings.
        SystemLoggingLevel = loggingConfig.SystemLoggingLevel;
    }

    [JsonProperty("systemLoggingLevel")]
    [JsonPropertyName("systemLoggingLevel")]
    public LoggingLevels SystemLoggingLevel { get; set; }
}
