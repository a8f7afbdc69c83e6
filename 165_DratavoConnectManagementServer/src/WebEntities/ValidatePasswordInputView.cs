using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// The password to check against the password security settings.
    /// </summary>
    public class ValidatePasswordInputView
    {
        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }
    }
}
