/*
 * Carries a user name with the current and new password as JSON, under the same property names for
 * Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ChangePasswordView
    {
        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonProperty("currentPassword")]
        [JsonPropertyName("currentPassword")]
        public string CurrentPassword { get; set; }

        [JsonProperty("newPassword")]
        [JsonPropertyName("newPassword")]
        public string NewPassword { get; set; }
    }
}
