namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents the channel options for gRPC.
    /// See https://grpc.io/docs/guides/performance/ for more information.
    /// </summary>
    public sealed class GrpcChannelOptions
    {
        /// <summary>
        /// The interval at which keepalive pings are sent.
        /// </summary>
        public int? KeepAliveTimeInMs { get; set; }

        /// <summary>
        /// The timeout for a keepalive ping request.
        /// </summary>
        public int? KeepAliveTimeoutInMs { get; set; }

        /// <summary>
        /// This parameter protects the server from pings that carry no data or headers that would result in the server sending data on the connection.
        /// </summary>
        public int? MaxPingsWithoutData { get; set; }

        /// <summary>
        /// Enabling pings without calls allows you to ensure the network path and server are still working when no calls are active.
        /// </summary>
        public bool? AllowedPingsWithoutCalls { get; set; }

        /// <summary>
        /// The maximum message size in bytes the channel/service can receive.
        /// </summary>
        public int? MaxReceivedMessageLength { get; set; }
    }
}
