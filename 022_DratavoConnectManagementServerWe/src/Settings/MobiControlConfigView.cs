using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    /// <summary>
    /// MobiControl server settings exchanged with the admin page; secrets only tell whether they are set.
    /// </summary>
    public class MobiControlConfigView
    {
        public MobiControlConfigView()
        {
        }

        /// <summary>
        /// The config must not be null.
        /// </summary>
        public MobiControlConfigView(MobiControlConfig config)
        {
            Enabled = config.Enabled;
            Url = config.Url;
            UserName = config.UserName;
            Password = new SecretView(config.Password);
            ClientId = config.ClientId;
            ClientSecret = new SecretView(config.ClientSecret);
            // A file name without base64 content still yields an empty FileView, so the page
            // always gets a certificate object.
            CertificateFile = config.CertificateBase64 == null
                ? new FileView()
                : new FileView(config.CertificateFileName, config.CertificateBase64, "application/x-x509-ca-cert");
        }

        /// <summary>
        /// Both serializers' attributes give the same names whichever serializer handles the view.
        /// </summary>
        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("url")]
        [JsonPropertyName("url")]
        public string Url { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public SecretView Password { get; set; }

        [JsonProperty("clientId")]
        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("clientSecret")]
        [JsonPropertyName("clientSecret")]
        public SecretView ClientSecret { get; set; }

        [JsonProperty("certificateFile")]
        [JsonPropertyName("certificateFile")]
        public FileView CertificateFile { get; set; }
    }
}
