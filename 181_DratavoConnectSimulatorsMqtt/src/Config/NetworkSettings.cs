/*
 * Holds the networkSettings section: a starting IP address, the prefix, suffix and numeric bounds
 * for host names, and an optional port. Port is nullable, so an absent key stays null rather than
 * becoming 0.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Mqtt.Config
{
    public class NetworkSettings
    {
        [ConfigurationKeyName(name: "ipAddressRangeStart")]
        public string IpAddressRangeStart { get; set; }

        [ConfigurationKeyName(name: "fqdnPrefix")]
        public string FqdnPrefix { get; set; }

        [ConfigurationKeyName(name: "fqdnSuffix")]
        public string FqdnSuffix { get; set; }

        [ConfigurationKeyName(name: "fqdnRangeMin")]
        public int FqdnRangeMin { get; set; }

        [ConfigurationKeyName(name: "fqdnRangeMax")]
        public int FqdnRangeMax { get; set; }

        [ConfigurationKeyName(name: "port")]
        public int? Port { get; set; }
    }
}
