using System.Configuration;

using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    /// <summary>
    /// Describes the configuration of the transport between the agent and the cloud components.
    /// </summary>
    /// <seealso cref="ITransportConfiguration" />
    public class TransportConfigurationSection : ConfigurationSection, ITransportConfiguration
    {
        /// <summary>
        /// The time for which the communication can stay without new data being sent and no response from the server.
        /// KeepAliveTimeout must be greater than or equal to 1 second to be configured. Or it can be Null or 0, to disable timeout.
        /// </summary>
        [ConfigurationProperty("CallDeadline", IsRequired = false, DefaultValue = null)]
        public long? CallDeadline
        {
            // A missing attribute yields null, which GetCallDeadline treats as no deadline; the
            // unit is seconds, as GetCallDeadline adds it with AddSeconds.
            get => (long?)this["CallDeadline"];
            set => this["CallDeadline"] = value;
        }

        /// <summary>
        /// The time the agent should wait in between reconnect attempts if the initial connection to DRATAVO CloudLink failed.
        /// </summary>
        [ConfigurationProperty(nameof(DelayBetweenReconnects), IsRequired = true)]
        public TimeSpan DelayBetweenReconnects
        {
            // Required, so loading a section without this attribute fails rather than falling back
            // to a zero delay.
            get => (TimeSpan)this[nameof(DelayBetweenReconnects)];
            set => this[nameof(DelayBetweenReconnects)] = value;
        }

        /// <summary>
        /// The period of inactivity in milliseconds used to determine if a connection should be checked for to ensure that it is still open.
        /// </summary>
        [ConfigurationProperty("KeepAliveTimeInMs", IsRequired = false, DefaultValue = null)]
        public int? KeepAliveTimeInMs
        {
            // Null leaves the keep-alive time unset; the value is read as milliseconds, unlike
            // CallDeadline which is in seconds.
            get => (int?)this["KeepAliveTimeInMs"];
            set => this["KeepAliveTimeInMs"] = value;
        }

        /// <summary>
        /// The amount of time to wait after sending a keepalive ping for the ping acknowledgement otherwise the connection will be considered as lost.
        /// </summary>
        [ConfigurationProperty("KeepAliveTimeoutInMs", IsRequired = false, DefaultValue = null)]
        public int? KeepAliveTimeoutInMs
        {
            get => (int?)this["KeepAliveTimeoutInMs"];
            set => this["KeepAliveTimeoutInMs"] = value;
        }

        /// <summary>
        /// The total number of pings sent before the pings are closed to preserve bandwidth.
        /// If this value must be greater than 0 or null for infinite pings then refresh the connection.
        /// </summary>
        [ConfigurationProperty("MaxPingsWithoutData", IsRequired = false, DefaultValue = int.MaxValue)]
        public int? MaxPingsWithoutData
        {
            // Defaults to int.MaxValue when the attribute is absent, so the getter returns a
            // number rather than null unless null is assigned explicitly.
            get => (int?)this["MaxPingsWithoutData"];
            set => this["MaxPingsWithoutData"] = value;
        }

        /// <summary>
        /// Gets the call deadline converted in absolute time.
        /// </summary>
        /// <returns></returns>
        public DateTime GetCallDeadline() => CallDeadline.HasValue && CallDeadline.Value != 0
            ? DateTime.UtcNow.AddSeconds(CallDeadline.Value)
            : DateTime.MaxValue;
    }
}
