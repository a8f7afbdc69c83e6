using System.Collections.Generic;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class BrowserInputActionView
    {
        /// <summary>
        /// Serialized keys stay lowercase "id" and "inputs" whatever the property names are.
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonProperty("inputs")]
        [JsonPropertyName("inputs")]
        public Dictionary<string, InputView> Inputs { get; set; }
    }
}
