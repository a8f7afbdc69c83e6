/*
 * Helpers over the shared entity abstractions: one reads the default broker name from settings,
 * and one gets the typed agent collection from a store.
 */
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;

namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public static class CloudLinkExtensions
    {
        public static string GetDefaultBrokerName(this IEntityCollection<Setting> settings)
        {
            if (settings == null)
            {
                throw new System.ArgumentNullException(nameof(settings));
            }

            // A missing setting gives null here through ?. so the fallback below covers it. For
            // example, with no "DefaultCloudLinkBroker" entry, the method returns "Default".
            var defaultNameSetting = settings.SingleOrDefault(PersistenceConstants.CloudLink.DefaultBrokerNameKey);
            var configuredDefaultName = defaultNameSetting?.Value;
            if (!string.IsNullOrWhiteSpace(configuredDefaultName))
            {
                return configuredDefaultName;
            }

            return PersistenceConstants.CloudLink.DefaultBrokerName;
        }

        /// <summary>
        /// Gets the store's agent collection typed as ICloudLinkAgentCollection, so callers can use
        /// its name and client-id lookups.
        /// </summary>
        public static ICloudLinkAgentCollection GetCloudLinkAgentCollection(this IEntityStore store) => store.NotNull().GetCollection<ICloudLinkAgentCollection, IEntity<CloudLinkAgent>, string, CloudLinkAgent>();
    }
}
