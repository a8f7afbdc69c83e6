/*
 * A request body that carries a password reset token together with the new password to set.
 */
using Newtonsoft.Json;
using SystemText = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ResetPasswordRequestView
    {
        [JsonProperty("resetPasswordToken")]
        [SystemText.JsonPropertyName("resetPasswordToken")]
        public string ResetPasswordToken { get; set; }

        [JsonProperty("newPassword")]
        [SystemText.JsonPropertyName("newPassword")]
        public string NewPassword { get; set; }
    }
}
