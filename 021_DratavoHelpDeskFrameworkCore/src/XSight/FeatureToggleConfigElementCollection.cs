// Stands in for Dratavo.XSight.Framework.Core.FeatureToggleConfigElementCollection (the XSight framework is not part
// of this repository): the toggle entries, keyed by id.
namespace Dratavo.XSight.Framework.Core
{
    using System.Configuration;

    public class FeatureToggleConfigElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FeatureToggleConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((FeatureToggleConfigElement)element).Id;
        }
    }
}
