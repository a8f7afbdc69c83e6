/*
 * Request body pairing a reset token with the new password. Both are plain strings, not validated
 * here, and have the same JSON names for Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ResetPasswordRequestView
    {
        [JsonProperty("resetPasswordToken")]
        [JsonPropertyName("resetPasswordToken")]
        public string ResetPasswordToken { get; set; }

        [JsonProperty("newPassword")]
        [JsonPropertyName("newPassword")]
        public string NewPassword { get; set; }
    }
}
