namespace Dratavo.HelpDesk.Framework.SelfHost.Configuration
{
    using System.Configuration;

    /// <summary>
    /// One hosted service: <c>&lt;service name="system" type="Namespace.Startup, Assembly" baseUri="http://+:8443/system/" /&gt;</c>.
    /// The name is the service's <see cref="ServiceStartup.ConfigSectionName"/>; services share a port under
    /// different paths.
    /// </summary>
    public class ServiceConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("name", IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        /// <summary>
        /// Assembly-qualified name of the service's <see cref="ServiceStartup"/>.
        /// </summary>
        [ConfigurationProperty("type")]
        public string Type
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("baseUri")]
        public string BaseUri
        {
            get { return (string)this["baseUri"]; }
        }

        /// <summary>
        /// The paths (comma separated) at which the service's routes are requested; by default the path of the
        /// base URI.
        /// </summary>
        [ConfigurationProperty("endPoint")]
        public string EndPoint
        {
            get
            {
                var endPoint = (string)this["endPoint"];
                if (!string.IsNullOrEmpty(endPoint) || string.IsNullOrEmpty(BaseUri))
                {
                    return endPoint ?? string.Empty;
                }

                var hostStart = BaseUri.IndexOf("://", System.StringComparison.Ordinal);
                var pathStart = BaseUri.IndexOf('/', hostStart < 0 ? 0 : hostStart + 3);
                return pathStart < 0 ? "/" : BaseUri.Substring(pathStart);
            }
        }

        /// <summary>
        /// Whether the service may be stopped and started through the service manager.
        /// </summary>
        [ConfigurationProperty("supportsServiceManagement", DefaultValue = true)]
        public bool SupportsServiceManagement
        {
            get { return (bool)this["supportsServiceManagement"]; }
        }
    }
}
