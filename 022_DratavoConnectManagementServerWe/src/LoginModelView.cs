namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Credentials posted at login, bound by name to "username" and "password" under either
    /// serializer.
    /// </summary>
    public class LoginModelView
    {
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [JsonProperty("password")]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        [JsonProperty("username")]
        [JsonPropertyName("username")]
        public string Username { get; set; }
    }
}
