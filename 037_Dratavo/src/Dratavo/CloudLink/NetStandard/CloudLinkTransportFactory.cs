using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Grpc.Core;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.X509Certificates;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// The CloudLink transport factory.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class CloudLinkTransportFactory
    {
        /// <summary>
        /// The supplier runs at most once, on the first channel creation. Only the returned
        /// sequence is cached; a deferred sequence is re-enumerated each time it is read.
        /// </summary>
        private readonly Lazy<IEnumerable<CertificateStoreSearchConfiguration>> _certificatesSearchConfiguration;

        /// <summary>
        /// <para>Creates a transport factory for CloudLink.</para>
        /// </summary>
        /// <param name="certificatesSearchConfigurationSupplier">
        /// Callback function to retrieve a <see cref="CertificateStoreSearchConfiguration"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="certificatesSearchConfigurationSupplier"/> is null.
        /// </exception>
        public CloudLinkTransportFactory(CertificateStoreConfigurationSupplier certificatesSearchConfigurationSupplier)
        {
            if (certificatesSearchConfigurationSupplier == null)
            {
                throw new ArgumentNullException(nameof(certificatesSearchConfigurationSupplier));
            }

            // Deferring the call keeps the constructor from touching the certificate stores.
            _certificatesSearchConfiguration = new Lazy<IEnumerable<CertificateStoreSearchConfiguration>>(() =>
            {
                return certificatesSearchConfigurationSupplier.Invoke();
            });
        }

        /// <summary>
        /// Creates a specific instance of the grpc client for the CloudLink agent.
        /// </summary>
        /// <param name="brokerEndpointDetails">
        /// The access point details for the optimal Broker instance which must be used by this agent.
        /// </param>
        /// <param name="tokenSupplier">
        /// Supplier function for constructing a new OAuth2 token based on supplied endpoint.
        /// </param>
        /// <param name="maxReceiveMessageLengthInMegaByte"> Max receive message length in Mega byte. </param>
        /// <returns>
        /// The configured CloudLink messenger client.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the input arguments are null or empty.
        /// </exception>
        public Messenger.MessengerClient CreateMessengerClient(Func<BrokerEndpointDetails> brokerEndpointDetails, Func<Task<AuthorizationTokenResponse>> tokenSupplier, int maxReceiveMessageLengthInMegaByte)
        {
            if (brokerEndpointDetails == null)
            {
                throw new ArgumentNullException(nameof(brokerEndpointDetails));
            }
            List<ChannelOption> channelOptions = new List<ChannelOption>
            {
                new ChannelOption("grpc.max_receive_message_length", maxReceiveMessageLengthInMegaByte * 1024 * 1024)
            };
            var channelCredentials = ChannelCredentials.Create(GetSslCredentials(), GetCallCredentials(tokenSupplier));
            // The target is only "host:port", so the URI scheme and path are dropped. The details
            // supplier is invoked twice here, once for the host and once for the port.
            var channel = new Channel(string.Format("{0}:{1}", brokerEndpointDetails().BrokerUri.Host, brokerEndpointDetails().BrokerUri.Port), channelCredentials, channelOptions);
            return CreateMessengerClient(channel);
        }

        /// <summary>
        /// Creates a specific instance of the grpc client for the CloudLink agent.
        /// </summary>
        /// <param name="brokerEndpoint">
        /// The Broker endpoint to connect to.
        /// </param>
        /// <param name="tokenSupplier">
        /// Supplier function for constructing a new OAuth2 token based on supplied endpoint.
        /// </param>
        /// <returns>
        /// The configured CloudLink messenger client.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the input arguments are null or empty.
        /// </exception>
        public Messenger.MessengerClient CreateMessengerClient(Uri brokerEndpoint, Func<Task<AuthorizationTokenResponse>> tokenSupplier)
        {
            if (brokerEndpoint == null)
            {
                throw new ArgumentNullException(nameof(brokerEndpoint));
            }
            if (tokenSupplier == null)
            {
                throw new ArgumentNullException(nameof(tokenSupplier));
            }

            return new Messenger.MessengerClient(CreateHttpsChannel(brokerEndpoint, tokenSupplier));
        }

        /// <summary>
        /// Creates a specific instance of the grpc client for the CloudLink agent.
        /// </summary>
        /// <param name="brokerEndpointDetails">
        /// The client details for the optimal Broker instance which must be used by this agent.
        /// </param>
        /// <param name="tokenSupplier">
        /// Supplier function for constructing a new OAuth2 token based on supplied endpoint.
        /// </param>
        /// <returns>
        /// The configured CloudLink messenger client.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the input arguments are null or empty.
        /// </exception>
        public Messenger.MessengerClient CreateMessengerClient(Func<BrokerEndpointDetails> brokerEndpointDetails, Func<Task<AuthorizationTokenResponse>> tokenSupplier)
        {
            if (brokerEndpointDetails == null)
            {
                throw new ArgumentNullException(nameof(brokerEndpointDetails));
            }
            // This overload sets no channel options, so the gRPC default receive limit applies.
            return CreateMessengerClient(brokerEndpointDetails().BrokerUri, tokenSupplier);
        }

        /// <summary>
        /// Creates a specific instance of the grpc client for the CloudLink agent.
        /// </summary>
        /// <param name="channel">
        /// This grpc channel is used to make relevant communication to the broker.
        /// </param>
        /// <returns>
        /// The configured CloudLink messenger client.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If any of the input arguments are null or empty.
        /// </exception>
        public Messenger.MessengerClient CreateMessengerClient(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            return new Messenger.MessengerClient(channel);
        }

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
        public Channel CreateHttpsChannel(Uri brokerEndpoint, Func<Task<AuthorizationTokenResponse>> tokenSupplier)
        {
            if (tokenSupplier == null)
            {
                throw new ArgumentNullException(nameof(tokenSupplier));
            }

            // The stores are searched again for every channel, so a certificate added later
            // reaches new channels only.
            var sslCredentials = GetSslCredentials();

            return new Channel(string.Format("{0}:{1}", brokerEndpoint.Host, brokerEndpoint.Port), ChannelCredentials.Create(sslCredentials, GetCallCredentials(tokenSupplier)));
        }

        /// <summary>
        /// This is reached through the extension method so that callers supply GrpcChannelOptions
        /// rather than raw ChannelOption lists.
        /// </summary>
        internal Channel CreateHttpsChannel(Uri brokerEndpoint, Func<Task<AuthorizationTokenResponse>> tokenSupplier, List<ChannelOption> channelOptions)
        {
            if (tokenSupplier == null)
            {
                throw new ArgumentNullException(nameof(tokenSupplier));
            }

            if (channelOptions == null)
            {
                throw new ArgumentNullException(nameof(channelOptions));
            }
            var sslCredentials = GetSslCredentials();

            return new Channel(string.Format("{0}:{1}", brokerEndpoint.Host, brokerEndpoint.Port), ChannelCredentials.Create(sslCredentials, GetCallCredentials(tokenSupplier)), channelOptions);
        }

        private SslCredentials GetSslCredentials()
        {
            // All matching certificates are joined into one PEM bundle that serves as the trusted
            // roots for TLS.
            var rootCretificate = string.Join(Environment.NewLine, CertificatesStoreUtils.FindCertificates(_certificatesSearchConfiguration.Value, true).Select(c => c.ToPemCertificateText()));
            // An empty store configuration or empty stores give an empty bundle, so channel
            // creation fails here and not at the first call.
            if (string.IsNullOrWhiteSpace(rootCretificate))
            {
                throw new ArgumentException("No root certificates were found for store configuration provided.");
            }
            return new SslCredentials(rootCretificate);
        }

        private static CallCredentials GetCallCredentials(Func<Task<AuthorizationTokenResponse>> tokenSupplier)
        {
            // The interceptor runs on every call, so tokenSupplier is invoked per call. Any token
            // caching has to happen inside the supplier.
            return CallCredentials.FromInterceptor(async (context, metadata) =>
            {
                var authorizationTokenResponse = await tokenSupplier.Invoke();
                var accessToken = authorizationTokenResponse.AccessToken;

                // The header carries the standard OAuth2 bearer form "Bearer <token>".
                metadata.Add("Authorization", $"Bearer {accessToken}");
            });
        }
    }
}
