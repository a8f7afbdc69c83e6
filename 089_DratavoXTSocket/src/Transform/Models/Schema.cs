using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Transform.Models
{
    /// <summary>
    /// as in client-schema.json
    /// </summary>
    public record Schema
    {
        /// <summary>
        /// Every property carries both a Newtonsoft and a System.Text.Json name so either
        /// serializer reads and writes the same short keys. Change both together.
        /// </summary>
        [JsonProperty("pid")]
        [System.Text.Json.Serialization.JsonPropertyName("pid")]
        public string ProgramId { get; set; }

        [JsonProperty("nm")]
        [System.Text.Json.Serialization.JsonPropertyName("nm")]
        public string Name { get; set; }

        [JsonProperty("fLst")]
        [System.Text.Json.Serialization.JsonPropertyName("fLst")]
        public string FList { get; set; }

        [JsonProperty("sig")]
        [System.Text.Json.Serialization.JsonPropertyName("sig")]
        public string Signature { get; set; }

        [JsonProperty("desc")]
        [System.Text.Json.Serialization.JsonPropertyName("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Get the plugin assembly version. Set in Plugin Properties
        ///
        /// <para><b>Only used in schemas version 6 and above where the
        /// Install Plugin Wizard is used to install the plugin.</b>
        /// </para>
        /// </summary>
        [JsonProperty("ver")]
        [System.Text.Json.Serialization.JsonPropertyName("ver")]
        public string Version { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;

        /// <summary>
        /// list of topics to advertise to iAM
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("tLst")]
        [JsonProperty("tLst")]
        public List<TopicList> TopicLists { get; set; } = new List<TopicList>();

        /// <summary>
        /// Newtonsoft collects unmapped properties here. It starts null, unlike Misc.
        /// </summary>
        [JsonExtensionData]
        internal Dictionary<string, JToken> NewtonSoftMisc { get; set; }

        /// <summary>
        /// System.Text.Json collects unmapped properties here. It starts as an empty dictionary.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        [System.Text.Json.Serialization.JsonInclude]
        internal Dictionary<string, System.Text.Json.JsonElement> Misc { get; set; } = new Dictionary<string, System.Text.Json.JsonElement>();
    }
}
