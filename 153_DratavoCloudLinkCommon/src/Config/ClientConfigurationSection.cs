using System.Configuration;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// The "Clients" section: the API clients allowed to ask for tokens, each stored with the
    /// salted hash of its secret.
    /// </summary>
    public sealed class ClientConfigurationSection : WritableConfigurationSection
    {
        private const string InformationPropertyName = "information";

        public ClientConfigurationSection() : base("Clients")
        {
        }

        [ConfigurationProperty(InformationPropertyName, IsDefaultCollection = true)]
        public ClientConfigurationCollection Information
        {
            get => (ClientConfigurationCollection)this[InformationPropertyName];
            set => this[InformationPropertyName] = value;
        }
    }

    /// <summary>
    /// The configured clients, keyed by name.
    /// </summary>
    [ConfigurationCollection(typeof(ClientConfigurationElement))]
    public sealed class ClientConfigurationCollection : ConfigurationElementCollection
    {
        public void Add(ClientConfigurationElement element) => BaseAdd(element);

        public void Clear() => BaseClear();

        protected override ConfigurationElement CreateNewElement() => new ClientConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ClientConfigurationElement)element).Name;
    }

    /// <summary>
    /// One client: its name, id, and the salt and hash of its secret.
    /// </summary>
    public sealed class ClientConfigurationElement : ConfigurationElement
    {
        private const string HashPropertyName = "hash";

        public ClientConfigurationElement()
        {
        }

        public ClientConfigurationElement(string name, string id, string salt, string hash)
        {
            Name = name;
            Id = id;
            Salt = salt;
            Hash = hash;
        }

        [ConfigurationProperty(Keywords.Name, IsKey = true, IsRequired = true)]
        public string Name
        {
            get => (string)this[Keywords.Name];
            set => this[Keywords.Name] = value;
        }

        [ConfigurationProperty(Keywords.Id)]
        public string Id
        {
            get => (string)this[Keywords.Id];
            set => this[Keywords.Id] = value;
        }

        [ConfigurationProperty(Keywords.Salt)]
        public string Salt
        {
            get => (string)this[Keywords.Salt];
            set => this[Keywords.Salt] = value;
        }

        [ConfigurationProperty(HashPropertyName)]
        public string Hash
        {
            get => (string)this[HashPropertyName];
            set => this[HashPropertyName] = value;
        }
    }
}
