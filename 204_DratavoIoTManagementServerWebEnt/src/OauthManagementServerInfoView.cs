/*
 * Holds the callback addresses for the implicit and authorization-code OAuth flows, together with
 * the server name, for web clients.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class OauthManagementServerInfoView
    {
        /// <summary>
        /// This is the only constructor, so every instance starts with exactly the three strings
        /// the caller passed, nulls included.
        /// </summary>
        public OauthManagementServerInfoView(string callbackurlImplicit, string callbackurlCode, string serverName)
        {
            CallBackUrlImplicit = callbackurlImplicit;
            CallBackUrlCode = callbackurlCode;
            ServerName = serverName;
        }

        [JsonProperty("callBackUrlImplicit")]
        [JsonPropertyName("callBackUrlImplicit")]
        public string CallBackUrlImplicit { get; set; }
        [JsonProperty("callBackUrlCode")]
        [JsonPropertyName("callBackUrlCode")]
        public string CallBackUrlCode { get; set; }
        [JsonProperty("serverName")]
        [JsonPropertyName("serverName")]
        public string ServerName { get; set; }
    }
}
