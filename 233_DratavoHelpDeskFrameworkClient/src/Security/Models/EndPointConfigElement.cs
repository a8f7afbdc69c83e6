namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Configuration;

    /// <summary>
    /// <c>&lt;add name="Token" path="api/token" /&gt;</c>
    /// </summary>
    public class EndPointConfigElement : ConfigurationElement, IEndPointConfig
    {
        /// <summary>
        /// This is the key of EndPointConfigCollection. RestApiConnection matches it ignoring case.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// An omitted path is empty, which resolves to the base URI itself.
        /// </summary>
        [ConfigurationProperty("path", DefaultValue = "")]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }

    public class EndPointConfigCollection : ConfigurationElementCollection
    {
        public void Add(EndPointConfigElement endPoint)
        {
            BaseAdd(endPoint);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new EndPointConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by Name, the same value RestApiConnection looks end points up by.
            return ((EndPointConfigElement)element).Name;
        }
    }
}
