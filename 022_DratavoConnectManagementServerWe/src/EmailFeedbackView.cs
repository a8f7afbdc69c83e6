/*
 * Holds a name, an email address and a message as plain JSON-bound strings, with matching keys for
 * both JSON libraries and no checks on their contents.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class EmailFeedbackView
    {
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonProperty("message")]
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
