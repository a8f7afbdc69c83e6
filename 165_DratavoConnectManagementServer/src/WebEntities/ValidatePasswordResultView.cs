using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Represents the result of a password validation operation
    /// </summary>
    public class ValidatePasswordResultView
    {
        /// <summary>
        /// Gets or sets the password requirement codes
        /// </summary>
        [JsonProperty("codes")]
        [JsonPropertyName("codes")]
        public IEnumerable<PasswordRequirementCode> Codes { get; set; }

        /// <summary>
        /// Gets or sets password requirement configuration
        /// </summary>
        [JsonProperty("requirements")]
        [JsonPropertyName("requirements")]
        public PasswordSecurityConfigView Requirements { get; set; }
    }
}
