namespace Dratavo.CloudLink.Contracts.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Linq;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
    using Dratavo.CloudLinkAgent.NetCore.AppConfig;

    /// <summary>
    /// One hosted WCF service of the "agent.host" section: where it listens and which contract, instance or factory type
    /// serves it. A ConfigurationSection, because the "agent.host" section itself (ServiceConfigurationSection) derives
    /// from it and carries the defaults of its entries.
    /// </summary>
    public class ServiceConfigurationElement : ConfigurationSection, IServiceConfiguration
    {
        [ConfigurationProperty("name", IsKey = true)]
        public string Name { get => (string)this["name"]; set => this["name"] = value; }

        [ConfigurationProperty("host")]
        public string Host { get => (string)this["host"]; set => this["host"] = value; }

        [ConfigurationProperty("path")]
        public string Path { get => (string)this["path"]; set => this["path"] = value; }

        [ConfigurationProperty("scheme", DefaultValue = "net.tcp")]
        public string Scheme { get => (string)this["scheme"]; set => this["scheme"] = value; }

        [ConfigurationProperty("port")]
        public int Port { get => (int)this["port"]; set => this["port"] = value; }

        [ConfigurationProperty("contractType"), TypeConverter(typeof(VersionInvariantTypeNameConverter))]
        public Type ContractType { get => (Type)this["contractType"]; set => this["contractType"] = value; }

        [ConfigurationProperty("instanceType"), TypeConverter(typeof(VersionInvariantTypeNameConverter))]
        public Type InstanceType { get => (Type)this["instanceType"]; set => this["instanceType"] = value; }

        [ConfigurationProperty("factoryType"), TypeConverter(typeof(VersionInvariantTypeNameConverter))]
        public Type FactoryType { get => (Type)this["factoryType"]; set => this["factoryType"] = value; }

        [ConfigurationProperty("sslCertificateThumbprint")]
        public string SslCertificateThumbrint { get => (string)this["sslCertificateThumbprint"]; set => this["sslCertificateThumbprint"] = value; }

        [ConfigurationProperty("clientCredentialType")]
        public int ClientCredentialType { get => (int)this["clientCredentialType"]; set => this["clientCredentialType"] = value; }

        [ConfigurationProperty("certificateValidationMode")]
        public int CertificateValidationMode { get => (int)this["certificateValidationMode"]; set => this["certificateValidationMode"] = value; }

        [ConfigurationProperty("principalPermissionMode")]
        public int PrincipalPermissionMode { get => (int)this["principalPermissionMode"]; set => this["principalPermissionMode"] = value; }

        [ConfigurationProperty("maxConcurrentCalls")]
        public int MaxConcurrentCalls { get => (int)this["maxConcurrentCalls"]; set => this["maxConcurrentCalls"] = value; }

        [ConfigurationProperty("openTimeoutInSeconds")]
        public int OpenTimeoutInSeconds { get => (int)this["openTimeoutInSeconds"]; set => this["openTimeoutInSeconds"] = value; }

        [ConfigurationProperty("receiveTimeoutInSeconds")]
        public int ReceiveTimeoutInSeconds { get => (int)this["receiveTimeoutInSeconds"]; set => this["receiveTimeoutInSeconds"] = value; }

        [ConfigurationProperty("sentTimeoutInSeconds")]
        public int SentTimeoutInSeconds { get => (int)this["sentTimeoutInSeconds"]; set => this["sentTimeoutInSeconds"] = value; }

        [ConfigurationProperty("maxStringContentLength")]
        public int MaxStringContentLength { get => (int)this["maxStringContentLength"]; set => this["maxStringContentLength"] = value; }

        [ConfigurationProperty("enabled", DefaultValue = true)]
        public bool Enabled { get => (bool)this["enabled"]; set => this["enabled"] = value; }

        public override bool IsReadOnly() => false;

        /// <summary>
        /// A detached copy holding this element's values.
        /// </summary>
        public ServiceConfigurationElement Clone()
        {
            var clone = new ServiceConfigurationElement();
            clone.UpdateUsingServiceConfiguration(this);
            clone.Enabled = Enabled;
            return clone;
        }

        /// <summary>
        /// Takes every value the other configuration sets (non-empty text, non-zero number, a type); unset values keep
        /// the ones this element already has.
        /// </summary>
        public void UpdateUsingServiceConfiguration(IServiceConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            Name = string.IsNullOrEmpty(configuration.Name) ? Name : configuration.Name;
            Host = string.IsNullOrEmpty(configuration.Host) ? Host : configuration.Host;
            Path = string.IsNullOrEmpty(configuration.Path) ? Path : configuration.Path;
            Scheme = string.IsNullOrEmpty(configuration.Scheme) ? Scheme : configuration.Scheme;
            Port = configuration.Port != 0 ? configuration.Port : Port;
            ContractType = configuration.ContractType ?? ContractType;
            InstanceType = configuration.InstanceType ?? InstanceType;
            FactoryType = configuration.FactoryType ?? FactoryType;
            SslCertificateThumbrint = string.IsNullOrEmpty(configuration.SslCertificateThumbrint) ? SslCertificateThumbrint : configuration.SslCertificateThumbrint;
            ClientCredentialType = configuration.ClientCredentialType != 0 ? configuration.ClientCredentialType : ClientCredentialType;
            CertificateValidationMode = configuration.CertificateValidationMode != 0 ? configuration.CertificateValidationMode : CertificateValidationMode;
            PrincipalPermissionMode = configuration.PrincipalPermissionMode != 0 ? configuration.PrincipalPermissionMode : PrincipalPermissionMode;
            MaxConcurrentCalls = configuration.MaxConcurrentCalls != 0 ? configuration.MaxConcurrentCalls : MaxConcurrentCalls;
            OpenTimeoutInSeconds = configuration.OpenTimeoutInSeconds != 0 ? configuration.OpenTimeoutInSeconds : OpenTimeoutInSeconds;
            ReceiveTimeoutInSeconds = configuration.ReceiveTimeoutInSeconds != 0 ? configuration.ReceiveTimeoutInSeconds : ReceiveTimeoutInSeconds;
            SentTimeoutInSeconds = configuration.SentTimeoutInSeconds != 0 ? configuration.SentTimeoutInSeconds : SentTimeoutInSeconds;
            MaxStringContentLength = configuration.MaxStringContentLength != 0 ? configuration.MaxStringContentLength : MaxStringContentLength;
            Enabled = configuration.Enabled;
        }
    }

    /// <summary>
    /// The &lt;services&gt; entries, keyed by name.
    /// </summary>
    [ConfigurationCollection(typeof(ServiceConfigurationElement))]
    public class ServiceConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new ServiceConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ServiceConfigurationElement)element).Name;
    }

    /// <summary>
    /// A host the agent may contact on a caller's behalf (LDAP, CA, STS).
    /// </summary>
    public class AccessibleHostConfigurationElement : ConfigurationElement, IAccessibleHostConfiguration
    {
        [ConfigurationProperty("hostName", IsKey = true, IsRequired = true)]
        public string HostName { get => (string)this["hostName"]; set => this["hostName"] = value; }
    }

    /// <summary>
    /// The &lt;accessibleHosts&gt; entries; none means every host is accessible.
    /// </summary>
    [ConfigurationCollection(typeof(AccessibleHostConfigurationElement))]
    public class AccessibleHostConfigurationElementCollection : ConfigurationElementCollection, IList<IAccessibleHostConfiguration>
    {
        public IAccessibleHostConfiguration this[int index]
        {
            get => (IAccessibleHostConfiguration)BaseGet(index);
            set => throw new NotSupportedException();
        }

        public override bool IsReadOnly() => false;

        bool ICollection<IAccessibleHostConfiguration>.IsReadOnly => false;

        public int IndexOf(IAccessibleHostConfiguration item) => BaseIndexOf((ConfigurationElement)item);

        public void Insert(int index, IAccessibleHostConfiguration item) => BaseAdd(index, (ConfigurationElement)item);

        public void RemoveAt(int index) => BaseRemoveAt(index);

        public void Add(IAccessibleHostConfiguration item) => BaseAdd((ConfigurationElement)item);

        public void Clear() => BaseClear();

        public bool Contains(IAccessibleHostConfiguration item) => BaseIndexOf((ConfigurationElement)item) >= 0;

        public void CopyTo(IAccessibleHostConfiguration[] array, int arrayIndex) => this.Cast<IAccessibleHostConfiguration>().ToList().CopyTo(array, arrayIndex);

        public bool Remove(IAccessibleHostConfiguration item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            BaseRemoveAt(index);
            return true;
        }

        IEnumerator<IAccessibleHostConfiguration> IEnumerable<IAccessibleHostConfiguration>.GetEnumerator() => this.Cast<IAccessibleHostConfiguration>().GetEnumerator();

        protected override ConfigurationElement CreateNewElement() => new AccessibleHostConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((AccessibleHostConfigurationElement)element).HostName;
    }

    /// <summary>
    /// Who may call the hosted services: a client certificate thumbprint and/or a Windows user name.
    /// </summary>
    public class ServiceAuthorizationConfigurationElement : ConfigurationElement, IServiceAuthorizationConfiguration
    {
        [ConfigurationProperty("certificateThumbprint")]
        public string CertificateThumbprint { get => (string)this["certificateThumbprint"]; set => this["certificateThumbprint"] = value; }

        [ConfigurationProperty("userName")]
        public string UserName { get => (string)this["userName"]; set => this["userName"] = value; }
    }
}
