/*
 * Holds a log level and message; only System.Text.Json attributes name its JSON fields.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities {
    public class FrontendLogsView {
        [JsonPropertyName("level")]
        public string Level { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
