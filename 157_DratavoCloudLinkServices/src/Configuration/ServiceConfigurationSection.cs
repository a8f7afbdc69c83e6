/*
 * Exposes a configuration section as the service configuration interface. The section's own
 * settings sit alongside a "services" collection, a list of accessible hosts and an authorization
 * element. Lookups by name match the service's Name case-insensitively and use the first match.
 * The clone variant starts from a copy of the section's own settings and overlays the matching
 * service's values.
 */
namespace Dratavo.CloudLink.Services.Configuration
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using Contracts.Configuration;
    using Abstractions.LegacyContracts.Configuration;

    public class ServiceConfigurationSection : ServiceConfigurationElement, IServiceConfigurationSection
    {
        /// <summary>
        /// Returning false keeps the loaded section editable at runtime. Without it, setting
        /// properties on the section would throw, because loaded configuration is otherwise locked.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }

        [ConfigurationProperty("services", IsDefaultCollection = true)]
        public ServiceConfigurationElementCollection Elements
        {
            get { return (ServiceConfigurationElementCollection)this["services"]; }
        }

        [ConfigurationProperty("accessibleHosts", IsDefaultCollection = true)]
        public AccessibleHostConfigurationElementCollection Hosts
        {
             get { return (AccessibleHostConfigurationElementCollection) this["accessibleHosts"]; }
        }

        [ConfigurationProperty("serviceAuthorization", IsDefaultCollection = true)]
        public ServiceAuthorizationConfigurationElement ServiceAuthorizationConfigurationElement
        {
            get { return (ServiceAuthorizationConfigurationElement)this["serviceAuthorization"]; }
        }

        public IEnumerable<IServiceConfiguration> Services
        {
            get { return Elements.Cast<IServiceConfiguration>(); }
        }

        /// <summary>
        /// Returns the hosts collection element itself as the list, so changes through this list
        /// act on the section's collection.
        /// </summary>
        public IList<IAccessibleHostConfiguration> AccessibleHosts
        {
            get { return Hosts; }
        }

        public IServiceAuthorizationConfiguration ServiceAuthorizationConfiguration
        {
            get {
                return ServiceAuthorizationConfigurationElement;
            }
        }

        /// <summary>
        /// Copies the section-level settings, falling back to a default element if Clone returns
        /// null. It then applies the first service whose Name matches, ignoring case. With no
        /// match, the section-level copy is returned unchanged, never null.
        /// </summary>
        public IServiceConfiguration CloneServiceConfigurationByName(string interfaceTypeName)
        {
            var configuration = Clone() ?? new ServiceConfigurationElement();
            foreach (var service in Services)
            {
                // Null entries in the collection are skipped rather than compared.
                if (service == null || !service.Name.Equals(interfaceTypeName, System.StringComparison.OrdinalIgnoreCase)) continue;
                configuration.UpdateUsingServiceConfiguration(service);
                break;
            }

            return configuration;
        }

        /// <summary>
        /// Unlike the clone variant, this returns the stored element itself, so changes to it
        /// affect the section. It returns null when no name matches.
        /// </summary>
        public IServiceConfiguration GetServiceConfigurationByName(string interfaceTypeName)
        {
            foreach (var service in Services)
            {
                if (service == null || !service.Name.Equals(interfaceTypeName, System.StringComparison.OrdinalIgnoreCase)) continue;
                return service;
            }

            return null;
        }
    }
}
