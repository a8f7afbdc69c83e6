using System.Configuration;

namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    /// <summary>
    /// The "outbound" section: one entry per broker connection, keyed by agent name, whose value is
    /// the Base64 of the connection's CloudLinkAgentConfigurationData JSON.
    /// </summary>
    public sealed class BrokerConfigurationSection : WritableConfigurationSection
    {
        private const string BrokersPropertyName = "brokers";

        public BrokerConfigurationSection() : base("outbound")
        {
        }

        [ConfigurationProperty(BrokersPropertyName, IsDefaultCollection = true)]
        public BrokerConfigurationCollection Brokers
        {
            get => (BrokerConfigurationCollection)this[BrokersPropertyName];
            set => this[BrokersPropertyName] = value;
        }
    }

    /// <summary>
    /// The broker connections, looked up by name.
    /// </summary>
    [ConfigurationCollection(typeof(BrokerConfigurationElement))]
    public sealed class BrokerConfigurationCollection : ConfigurationElementCollection
    {
        public new BrokerConfigurationElement this[string name] => (BrokerConfigurationElement)BaseGet(name);

        public void Add(BrokerConfigurationElement element) => BaseAdd(element);

        public void Remove(string name) => BaseRemove(name);

        public void Clear() => BaseClear();

        protected override ConfigurationElement CreateNewElement() => new BrokerConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((BrokerConfigurationElement)element).Name;
    }

    /// <summary>
    /// One broker connection: the agent name and its encoded configuration.
    /// </summary>
    public sealed class BrokerConfigurationElement : ConfigurationElement, INamed
    {
        public BrokerConfigurationElement()
        {
        }

        public BrokerConfigurationElement(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("value")]
        public string Value
        {
            get => (string)this["value"];
            set => this["value"] = value;
        }
    }
}
