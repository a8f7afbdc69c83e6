/*
 * Request body carrying the user name for a password reset link request, named "userName" for both
 * serializers.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ResetPasswordLinkRequestView
    {
        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }
    }
}
