namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Configuration;

    /// <summary>
    /// An OAuth client: its id is the audience of the tokens it gets, its base64url secret signs them.
    /// </summary>
    public class JwtAudience : ConfigurationElement
    {
        [ConfigurationProperty("clientId", IsRequired = true)]
        public string ClientId
        {
            get { return (string)this["clientId"]; }
            set { this["clientId"] = value; }
        }

        [ConfigurationProperty("base64Secret")]
        public string Base64Secret
        {
            get { return (string)this["base64Secret"]; }
            set { this["base64Secret"] = value; }
        }

        [ConfigurationProperty("grantType")]
        public string GrantType
        {
            get { return (string)this["grantType"]; }
            set { this["grantType"] = value; }
        }
    }
}
