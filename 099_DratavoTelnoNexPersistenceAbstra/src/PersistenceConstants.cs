/*
 * Holds the settings key for the default broker name and the fallback name that
 * GetDefaultBrokerName returns.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public static class PersistenceConstants
    {
        public static class CloudLink
        {
            public const string DefaultBrokerName = "Default";
            public const string DefaultBrokerNameKey = "DefaultCloudLinkBroker";
        }
    }
}
