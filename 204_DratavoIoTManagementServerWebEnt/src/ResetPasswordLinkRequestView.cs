/*
 * A request body that names the user for whom a password reset link is requested.
 */
using Newtonsoft.Json;
using SystemText = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ResetPasswordLinkRequestView
    {
        [JsonProperty("userName")]
        [SystemText.JsonPropertyName("userName")]
        public string UserName { get; set; }
    }
}
