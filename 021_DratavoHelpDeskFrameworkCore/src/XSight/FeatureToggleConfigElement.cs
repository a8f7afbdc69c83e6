// Stands in for Dratavo.XSight.Framework.Core.FeatureToggleConfigElement (the XSight framework is not part of this
// repository): one <add id="..." enabled="..."/> entry of the feature toggle section.
namespace Dratavo.XSight.Framework.Core
{
    using System.Configuration;

    public class FeatureToggleConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool IsEnabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }
    }
}
