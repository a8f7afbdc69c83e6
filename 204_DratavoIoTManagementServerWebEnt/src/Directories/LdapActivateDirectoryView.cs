/*
 * Carries a single integer id under the JSON key "id" for both Newtonsoft and System.Text.Json.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Directories
{
    public class LdapActivateDirectoryView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }
    }
}
