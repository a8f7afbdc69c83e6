using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Grpc.Core;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// Consists of supporting Cloudlink Transport utilities.
    /// </summary>
    public static class CloudLinkTransportUtils
    {
        /// <summary>
        /// Provides Default Certificate Store configurations.
        /// </summary>
        public static IEnumerable<CertificateStoreSearchConfiguration> CreateDefaultCertificateStoreConfiguration()
        {
            // This iterator yields LocalMachine Root and then CertificateAuthority, and rebuilds
            // both entries on each enumeration.
            yield return new CertificateStoreSearchConfiguration(StoreLocation.LocalMachine, StoreName.Root);
            yield return new CertificateStoreSearchConfiguration(StoreLocation.LocalMachine, StoreName.CertificateAuthority);
        }

        /// <summary>
        /// Supplies Grpc Channel options based on <see cref="GrpcChannelOptions"/>.
        /// </summary>
        /// <param name="grpcChannelOptions">Options for the gRPC channel.</param>
        /// <returns>The set of grpc options as per the Grpc naming convention instructed by <see cref="ChannelOption"/>.</returns>
        public static List<ChannelOption> CreateDefaultChannelOptions(GrpcChannelOptions grpcChannelOptions)
        {
            // An option is added only when its value is set. An empty list leaves every gRPC
            // default in place.
            var channelOptions = new List<ChannelOption> { };
            if (grpcChannelOptions.KeepAliveTimeInMs.HasValue)
            {
                channelOptions.Add(new ChannelOption("grpc.keepalive_time_ms", grpcChannelOptions.KeepAliveTimeInMs.Value));
            }

            if (grpcChannelOptions.KeepAliveTimeoutInMs.HasValue)
            {
                channelOptions.Add(new ChannelOption("grpc.keepalive_timeout_ms", grpcChannelOptions.KeepAliveTimeoutInMs.Value));
            }

            if (grpcChannelOptions.MaxPingsWithoutData.HasValue)
            {
                channelOptions.Add(new ChannelOption("grpc.http2.max_pings_without_data", grpcChannelOptions.MaxPingsWithoutData.Value));
            }

            if (grpcChannelOptions.MaxReceivedMessageLength.HasValue)
            {
                // The value is in megabytes, for example 8 becomes 8 * 1024 * 1024 = 8388608
                // bytes.
                channelOptions.Add(new ChannelOption("grpc.max_receive_message_length", Convert.ToInt32(grpcChannelOptions.MaxReceivedMessageLength) * 1024 * 1024)); // convert MBs to Bytes
            }

            if (grpcChannelOptions.AllowedPingsWithoutCalls.HasValue)
            {
                // false adds nothing, which is the same as leaving the value unset.
                if (grpcChannelOptions.AllowedPingsWithoutCalls.Value)
                {
                    channelOptions.Add(new ChannelOption("grpc.keepalive_permit_without_calls", 1));
                }
            }

            return channelOptions;
        }
    }
}
