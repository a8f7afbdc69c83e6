using Newtonsoft.Json;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// The signed-in user, as the user info endpoint of the identity provider returns it
    /// (OpenID Connect claim names).
    /// </summary>
    public class DeviceUserPerson
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
