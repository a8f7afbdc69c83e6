/*
 * Holds a database name and location as two strings, named alike for both JSON serializers.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DatabaseConfigView
    {
        [JsonProperty("databaseName")]
        [JsonPropertyName("databaseName")]
        public string DatabaseName { get; set; }

        [JsonProperty("databaseLocation")]
        [JsonPropertyName("databaseLocation")]
        public string DatabaseLocation { get; set; }
    }
}
