// Stands in for Dratavo.XSight.Framework.Core.FeatureToggleConfigCollection (the XSight framework is not part of this
// repository): the configuration section that lists the feature toggles.
namespace Dratavo.XSight.Framework.Core
{
    using System.Configuration;

    public class FeatureToggleConfigCollection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public FeatureToggleConfigElementCollection Toggles
        {
            get { return (FeatureToggleConfigElementCollection)this[""]; }
        }
    }
}
