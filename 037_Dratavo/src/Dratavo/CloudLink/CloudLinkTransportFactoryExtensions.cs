using System;
using System.Threading.Tasks;
using Grpc.Core;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.NetStandard;

namespace Dratavo.CloudLink
{
    /// <summary>
    /// For all <see cref="CloudLinkTransportFactory"/> extensions.
    /// </summary>
    public static class CloudLinkTransportFactoryExtensions
    {
        /// <summary>
        /// Creates a specific instance of the grpc channel for the CloudLink agent.
        /// </summary>
        /// <param name="brokerEndpoint">
        /// The Broker endpoint to connect to.
        /// </param>
        /// <param name="tokenSupplier">
        /// Callback function to retrieve an authorization token for the gRPC service.
        /// </param>
        /// <returns>
        /// The CloudLink gRPC channel.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the parameters are null or empty.
        /// </exception>
        public static Channel CreateHttpsChannel(this CloudLinkTransportFactory factory, Uri brokerEndpoint,
            Func<Task<AuthorizationTokenResponse>> tokenSupplier, GrpcChannelOptions grpcChannelOptions)
        {
            // CreateDefaultChannelOptions reads the options without a null check, so a null value
            // is rejected here before it can fail there.
            if (grpcChannelOptions == null)
            {
                throw new ArgumentNullException(nameof(grpcChannelOptions));
            }

            // Only the options that are set on grpcChannelOptions are passed on; anything left
            // unset keeps the gRPC channel default.
            return factory.CreateHttpsChannel(brokerEndpoint, tokenSupplier,
                CloudLinkTransportUtils.CreateDefaultChannelOptions(grpcChannelOptions));
        }
    }
}
