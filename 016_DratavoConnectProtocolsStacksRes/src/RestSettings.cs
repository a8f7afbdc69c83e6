using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Registration settings for the REST API Protocol Adapter
    /// </summary>
    public class RestSettings : SettingsNG
    {
        /// <summary>
        /// A collection of discovered devices when discovery support is present in REST integration.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<DiscoveredDevice> DiscoveredDevices { get; set; }

        /// <summary>
        /// Specifies whether the API server requires requests to use TLS security. 
        /// Default is (false).
        /// </summary>
        [JsonPropertyName("UseTls")]
        public bool UseTls { get; set; }
        
        /// <summary>
        /// Creates a shallow copy of this instance
        /// </summary>
        /// <returns>Creates a new object that is a shallow copy of this instance.</returns>
        public RestSettings CreateShallowCopy()
        {         
            // The copy shares WhrSubscriberInfo and DiscoveredDevices with the original, so
            // changes made through either one are visible in both.
            return (RestSettings)MemberwiseClone();
        }

        /// <summary>
        /// The webhook subscribers, keyed by component id.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<WhrSubscriberInfo>> WhrSubscriberInfo { get; set; } = new Dictionary<string, List<WhrSubscriberInfo>>();
    }
}
