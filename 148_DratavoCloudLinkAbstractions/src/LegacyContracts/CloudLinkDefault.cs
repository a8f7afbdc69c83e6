using System;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts
{
    /// <summary>
    /// Path names and shared settings used by both sides; changing a path value changes the address
    /// that clients and agents have to agree on.
    /// </summary>
    public static class CloudLinkDefault
    {
        /// <summary>
        /// The address to the CloudLinkAgent client path.
        /// </summary>
        public const string CloudLinkAgentPath = "CLA";

        /// <summary>
        /// The address to the Remote Directory Service client path.
        /// </summary>
        public const string RemoteDirectoryServicePath = "RDS";

        /// <summary>
        /// The address to the Remote AdscManager Service client path.
        /// </summary>
        public const string RemoteAdscManagerServicePath = "RADCS";

        /// <summary>
        /// The address to the heartbeat service client path.
        /// </summary>
        public const string HeartbeatServicePath = "HB";

        /// <summary>
        /// The address to the Remote SecurityTokenServiceContextPath service client path.
        /// </summary>
        public const string RemoteSecurityTokenServiceContextPath = "RSTSC";

        /// <summary>
        /// The name of the Trace Stream.
        /// </summary>
        public const string TraceStream = "CloudLink";

        /// <summary>
        /// The heartbeat frequency.
        /// </summary>
        public static readonly TimeSpan HeartbeatFrequency = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Concrete Factory Key
        /// </summary>
        public const string ConcreteFactoryKey = "ConcreteFactory";

        /// <summary>
        /// Separator for values gathered from a dictionary
        /// </summary>
        public const string ValuesSeparator = "||";
    }
}
