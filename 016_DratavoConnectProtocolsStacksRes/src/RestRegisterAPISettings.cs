using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// POJO to be used for deserializing a /registerapi JSON request for AMAPA
    /// </summary>
    public class RestRegisterAPISettings
    {
        /// <summary>
        /// Ctor
        /// </summary>
        [JsonConstructor]
        public RestRegisterAPISettings()
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public RestRegisterAPISettings(RestSettings restRegistrationSettings, Dictionary<string, List<WhrSubscriberInfo>> whrSubscriberInfo)
        {
            // Stores the dictionary reference as given, so later changes to the caller's
            // dictionary show up here.
            RestRegistrationSettings = restRegistrationSettings;
            WhrSubscriberInfo = whrSubscriberInfo;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public RestRegisterAPISettings(RestSettings restRegistrationSettings, string componentId, List<WhrSubscriberInfo> whrSubscriberInfoForCurrentComponent)
        {
            RestRegistrationSettings = restRegistrationSettings;
            // A null or empty list leaves WhrSubscriberInfo null rather than holding an empty
            // entry for componentId.
            if (whrSubscriberInfoForCurrentComponent != null && whrSubscriberInfoForCurrentComponent.Count > 0)
            {
                // Only the current component's key is present, which matches the ComponentId
                // lookup in HandleRegisterInputAsync.
                WhrSubscriberInfo = new Dictionary<string, List<WhrSubscriberInfo>>() { { componentId, whrSubscriberInfoForCurrentComponent } };
            }
        }

        // The settings are part of a hierarchy so must explicitly define they come from the
        // RestRegistrationSettings JSON property. Ordering of properties is also a factor 
        // for initialization and validation
        /// <summary>
        /// The rest registration settings
        /// </summary>
        [JsonPropertyName("RestRegistrationSettings")]
        public RestSettings RestRegistrationSettings { get; set; }

        /// <summary>
        /// The WhrSubscriberInfo for the subscribers to be added by webhook receiver
        /// </summary>
        [JsonPropertyName("WhrSubscriberInfo")]
        public Dictionary<string, List<WhrSubscriberInfo>> WhrSubscriberInfo { get; set; }

        /// <summary>
        /// Converts the object to a <see cref="RestSettings"/>
        /// </summary>
        /// <returns>A new <see cref="RestSettings"/>> built from the contents of this object</returns>
        public RestSettings ToRestSettings()
        {
            // Works on the same object, not a copy: RestRegistrationSettings itself gets the
            // subscribers and is what gets returned. It throws if RestRegistrationSettings is
            // null.
            var restSettings = RestRegistrationSettings;
            // Null becomes an empty dictionary, so code after this can call TryGetValue and Count
            // without null checks.
            restSettings.WhrSubscriberInfo = WhrSubscriberInfo ?? new Dictionary<string, List<WhrSubscriberInfo>>();
            return restSettings;
        }
    }
}
