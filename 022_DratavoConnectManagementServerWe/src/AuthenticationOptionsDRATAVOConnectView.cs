using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Represents the Web Entity Authentication Options DRATAVOConnect.
    /// </summary>
    public class AuthenticationOptionsDRATAVOConnectView
    {
        /// <summary>
        /// Gets or sets the DirectoryEnabled.
        /// </summary>
        /// <value>
        /// The enabled.
        /// </value>
        [JsonProperty("directoriesEnabled")]
        [JsonPropertyName("directoriesEnabled")]
        public bool DirectoriesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the DirectoryId.
        /// </summary>
        /// <value>
        /// The directory identifier.
        /// </value>
        [JsonProperty("directoryId")]
        [JsonPropertyName("directoryId")]
        public int? DirectoryId { get; set; }
    }
}
