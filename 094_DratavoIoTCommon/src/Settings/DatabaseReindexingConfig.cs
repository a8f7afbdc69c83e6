/*
 * Reindexing settings. When the JSON omits the request timeout, it defaults to 1800 seconds.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Common.Settings
{
    public class DatabaseReindexingConfig
    {
        [JsonPropertyName("ReindexingRequestTimeoutSec")]
        public int ReindexingRequestTimeoutSec { get; set; } = 30 * 60;
    }
}
