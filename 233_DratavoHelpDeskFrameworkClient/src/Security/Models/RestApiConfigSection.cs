namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// One REST API of the "restApis" section:
    /// <c>&lt;restApi name="mobiControlRestApi" baseUri="https://mc/MobiControl/" portNumber="443"&gt;&lt;endPoints&gt;&lt;add name="Token" path="api/token" /&gt;&lt;/endPoints&gt;&lt;/restApi&gt;</c>.
    /// </summary>
    public class RestApiConfigSection : ConfigurationSection, IRestApiConfig
    {
        /// <summary>
        /// This is the key in RestApiConfigElementCollection. GetConfig compares it
        /// case-sensitively, unlike end point names.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("baseUri")]
        public string BaseUri
        {
            get { return (string)this["baseUri"]; }
            set { this["baseUri"] = value; }
        }

        /// <summary>
        /// The default 0 keeps the port written in baseUri.
        /// </summary>
        [ConfigurationProperty("portNumber", DefaultValue = 0)]
        public int PortNumber
        {
            get { return (int)this["portNumber"]; }
            set { this["portNumber"] = value; }
        }

        /// <summary>
        /// With both certificate settings empty, no client certificate is sent. A path wins over a
        /// serial number.
        /// </summary>
        [ConfigurationProperty("certificatePath", DefaultValue = "")]
        public string CertificatePath
        {
            get { return (string)this["certificatePath"]; }
            set { this["certificatePath"] = value; }
        }

        [ConfigurationProperty("certificateSerialNumber", DefaultValue = "")]
        public string CertificateSerialNumber
        {
            get { return (string)this["certificateSerialNumber"]; }
            set { this["certificateSerialNumber"] = value; }
        }

        [ConfigurationProperty("isUntrustedCertificate", DefaultValue = false)]
        public bool IsUntrustedCertificate
        {
            get { return (bool)this["isUntrustedCertificate"]; }
            set { this["isUntrustedCertificate"] = value; }
        }

        [ConfigurationProperty("endPoints")]
        public EndPointConfigCollection EndPoints
        {
            get { return (EndPointConfigCollection)this["endPoints"]; }
        }

        /// <summary>
        /// The configured end points; setting it replaces them.
        /// </summary>
        public IEnumerable<IEndPointConfig> ApiEndPoints
        {
            get
            {
                // Returns a copy, so changing the list doesn't change the configuration.
                return EndPoints.Cast<IEndPointConfig>().ToList();
            }

            set
            {
                // Clearing first makes assignment a replacement, and null leaves no end points.
                // Assigning the getter's result back keeps the end points, since that copy was
                // made before the clear.
                EndPoints.Clear();
                foreach (var endPoint in value ?? Enumerable.Empty<IEndPointConfig>())
                {
                    // Each end point is copied into a new element, as the collection holds only
                    // EndPointConfigElement.
                    EndPoints.Add(new EndPointConfigElement { Name = endPoint.Name, Path = endPoint.Path });
                }
            }
        }
    }

    /// <summary>
    /// The "restApis" section: the REST APIs a service calls, by name.
    /// </summary>
    public class RestApiConfigCollection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(RestApiConfigSection), AddItemName = "restApi")]
        public RestApiConfigElementCollection RestApis
        {
            get { return (RestApiConfigElementCollection)this[""]; }
        }

        /// <summary>
        /// The configuration of the named API, or null.
        /// </summary>
        public IRestApiConfig GetConfig(string name)
        {
            // Exact, case-sensitive match. An unknown name returns null rather than throwing.
            return RestApis.Cast<RestApiConfigSection>().FirstOrDefault(restApi => restApi.Name == name);
        }
    }

    public class RestApiConfigElementCollection : ConfigurationElementCollection, IEnumerable<RestApiConfigSection>
    {
        protected override string ElementName => "restApi";

        /// <summary>
        /// BasicMap: the file lists restApi elements directly, without add, remove or clear.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override ConfigurationElement CreateNewElement()
        {
            return new RestApiConfigSection();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RestApiConfigSection)element).Name;
        }

        /// <summary>
        /// Gives LINQ a typed sequence. The cast holds because CreateNewElement only ever makes
        /// RestApiConfigSection.
        /// </summary>
        IEnumerator<RestApiConfigSection> IEnumerable<RestApiConfigSection>.GetEnumerator()
        {
            foreach (RestApiConfigSection element in (IEnumerable)this)
            {
                yield return element;
            }
        }
    }
}
