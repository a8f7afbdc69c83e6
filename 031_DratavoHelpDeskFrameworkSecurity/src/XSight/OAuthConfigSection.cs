// Stands in for Dratavo.XSight.Framework.Security.Models.OAuthConfigSection (the XSight framework is not part of this
// repository): the "oAuthConfig" section with the OAuth clients and the token provider settings.
namespace Dratavo.XSight.Framework.Security.Models
{
    using System.Configuration;
    using Dratavo.HelpDesk.Framework.Security.Models;

    public class OAuthConfigSection : ConfigurationSection
    {
        /// <summary>
        /// The HelpDesk web application; its secret signs the tokens the services accept.
        /// </summary>
        [ConfigurationProperty("valraNixClient", IsRequired = true)]
        public JwtAudience ValraNixClient
        {
            get { return (JwtAudience)this["valraNixClient"]; }
        }

        /// <summary>
        /// The client registered with the device-management server.
        /// </summary>
        [ConfigurationProperty("mobiControlClient")]
        public JwtAudience MobiControlClient
        {
            get { return (JwtAudience)this["mobiControlClient"]; }
        }

        [ConfigurationProperty("valraNixProvider")]
        public OAuthProviderConfigElement ValraNixProvider
        {
            get { return (OAuthProviderConfigElement)this["valraNixProvider"]; }
        }
    }

    /// <summary>
    /// Settings of the HelpDesk token provider.
    /// </summary>
    public class OAuthProviderConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("allowAccessToAllServices", DefaultValue = false)]
        public bool AllowAccessToAllServices
        {
            get { return (bool)this["allowAccessToAllServices"]; }
        }

        [ConfigurationProperty("authorizeRedirectUri")]
        public string AuthorizeRedirectUri
        {
            get { return (string)this["authorizeRedirectUri"]; }
        }

        [ConfigurationProperty("temporaryTokenExpireTimeInSeconds")]
        public int? TemporaryTokenExpireTimeInSeconds
        {
            get { return (int?)this["temporaryTokenExpireTimeInSeconds"]; }
        }
    }
}
