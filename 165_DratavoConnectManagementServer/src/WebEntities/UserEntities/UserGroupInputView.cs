using Newtonsoft.Json;
using Dratavo.Connect.Common;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// A user group to create; only groups of the Identity source may be created by hand.
    /// </summary>
    public class UserGroupInputView
    {
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("source")]
        [JsonPropertyName("source")]
        public IDPSource Source { get; set; }
    }
}
