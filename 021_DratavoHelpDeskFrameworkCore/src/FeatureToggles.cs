namespace Dratavo.HelpDesk.Framework.Core
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Reads the feature toggles of the "featureToggles" configuration section.
    /// </summary>
    public static class FeatureToggles
    {
        /// <summary>
        /// Name of the configuration section holding the toggles.
        /// </summary>
        public const string SectionName = "featureToggles";

        /// <summary>
        /// Gets the configured toggles, or null when the section is absent.
        /// </summary>
        public static IEnumerable<global::Dratavo.XSight.Framework.Core.FeatureToggleConfigElement> Toggles
        {
            get
            {
                var section = ConfigurationManager.GetSection(SectionName) as global::Dratavo.XSight.Framework.Core.FeatureToggleConfigCollection;
                return section?.Toggles.Cast<global::Dratavo.XSight.Framework.Core.FeatureToggleConfigElement>().ToList();
            }
        }

        /// <summary>
        /// A toggle that is not configured counts as disabled.
        /// </summary>
        public static bool IsEnabled(string id)
        {
            return Toggles?.Any(toggle => toggle.Id == id && toggle.IsEnabled) ?? false;
        }
    }
}
