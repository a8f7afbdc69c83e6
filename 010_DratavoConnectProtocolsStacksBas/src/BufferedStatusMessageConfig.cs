/*
 * Holds a JSON-bound wait time for buffered status messages, which stays at 300 seconds when the
 * JSON omits it.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public class BufferedStatusMessageConfig
    {
        [JsonPropertyName("waitTimeSeconds")]
        public int WaitTimeSeconds { get; set; } = 300;
        public override string ToString()
        {
            // With the default value this renders as "WaitTimeSeconds=300".
            return $"{nameof(WaitTimeSeconds)}={WaitTimeSeconds}";
        }
    }
}
