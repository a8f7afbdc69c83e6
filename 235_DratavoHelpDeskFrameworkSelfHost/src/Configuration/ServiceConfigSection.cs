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
        /// Whether the service may be stopped and started through the service manager.
        /// </summary>
        [ConfigurationProperty("supportsServiceManagement", DefaultValue = true)]
        public bool SupportsServiceManagement
        {
            get { return (bool)this["supportsServiceManagement"]; }
        }
    }
}
