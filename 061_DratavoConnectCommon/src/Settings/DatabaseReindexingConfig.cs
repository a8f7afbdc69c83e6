/*
 * Carries the reindexing request timeout in seconds, which is 1800 (thirty minutes) unless set.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Settings
{
    public class DatabaseReindexingConfig
    {
        [JsonPropertyName("ReindexingRequestTimeoutSec")]
        public int ReindexingRequestTimeoutSec { get; set; } = 1800;
    }
}
