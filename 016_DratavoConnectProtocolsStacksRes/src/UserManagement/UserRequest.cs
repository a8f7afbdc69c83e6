/*
 * JSON payload of a user-management request, read from an incoming message's Resource and passed
 * to the orchestrator's actions.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement
{
    public sealed class UserRequest
    {
        [JsonPropertyName("userName")]
        public string UserName { get; set; }
        [JsonPropertyName("userLevel")]
        public string UserLevel { get; set; }
        [JsonPropertyName("newPassword")]
        public string NewPassword { get; set; }
        [JsonPropertyName("confirmNewPassword")]
        public string ConfirmNewPassword { get; set; }
    }
}
