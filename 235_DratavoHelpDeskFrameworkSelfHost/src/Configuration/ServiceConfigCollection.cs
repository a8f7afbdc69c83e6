namespace Dratavo.HelpDesk.Framework.SelfHost.Configuration
{
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// The "services" section: the services the host starts.
    /// </summary>
    public class ServiceConfigCollection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(ServiceConfigSection), AddItemName = "service")]
        public ServiceConfigElementCollection Services
        {
            get { return (ServiceConfigElementCollection)this[""]; }
        }

        /// <summary>
        /// The entry of the named service, or null.
        /// </summary>
        public ServiceConfigSection GetConfig(string name)
        {
            // Exact, case-sensitive match; null when absent. HostBundle compares service names
            // ignoring case.
            return Services.Cast<ServiceConfigSection>().FirstOrDefault(service => service.Name == name);
        }
    }

    public class ServiceConfigElementCollection : ConfigurationElementCollection
    {
        protected override string ElementName => "service";

        /// <summary>
        /// BasicMap: the file lists service elements directly, without add, remove or clear.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override ConfigurationElement CreateNewElement()
        {
            return new ServiceConfigSection();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by Name, the value HostBundle checks against each startup's own name.
            return ((ServiceConfigSection)element).Name;
        }
    }
}
