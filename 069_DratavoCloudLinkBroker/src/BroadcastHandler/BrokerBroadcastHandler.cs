/*
 * Sends one message to every other broker that the discovery service lists for an agent, in
 * parallel, and logs how many sends threw. InitiateBroadCast first fetches the agent's broker
 * connections through the discovery handler. It skips the entry whose DNS matches this broker's
 * configured authority and starts one task per remaining broker. Each task builds a messenger
 * client whose token callback asks the token generator for a token for the same agent, and then
 * all tasks are awaited together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.AccessTokenHandler;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.DiscoveryService.HttpHandlers;
using Dratavo.CloudLink.NetStandard;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.BroadcastHandler
{
    public class BrokerBroadcastHandler : IBrokerBroadcastHandler
    {
        private readonly IDiscoveryServiceHandler _discoveryServiceHandler;
        private readonly DiscoveryServiceConfiguration _discoveryServiceConfiguration;
        private readonly AuthorizationConfiguration _authConfigOptions;
        private readonly IAccessTokenGenerator _accessTokenGenerator;
        private readonly ILogger<BrokerBroadcastHandler> _logger;
        public BrokerBroadcastHandler(IDiscoveryServiceHandler discoveryServiceHandler, IAccessTokenGenerator accessTokenGenerator, IOptions<DiscoveryServiceConfiguration> options, IOptions<AuthorizationConfiguration> authConfigOptions, ILoggerFactory loggerFactory)
        {
            _discoveryServiceHandler = discoveryServiceHandler;
            _discoveryServiceConfiguration = options.Value;
            _authConfigOptions = authConfigOptions.Value;
            _accessTokenGenerator = accessTokenGenerator;
            _logger = loggerFactory.CreateLogger<BrokerBroadcastHandler>();
        }


        public async Task InitiateBroadCast(string cloudlinkAgentId, ProtoMessage protoMessage)
        {
            var connections = await _discoveryServiceHandler.GetCloudLinkAgentBrokerConnectionInfo(cloudlinkAgentId);

            var transportFactory = CreateTransportFactory();

            int failed = 0;

            var tasks = new List<Task<ProtoMessage>>();
            foreach (var connection in connections)
            {
                // The comparison ignores case and surrounding spaces, so " Broker.Example " and
                // "broker.example" count as the same host and this broker skips its own entry.
                if (!connection.BrokerDns.Trim().ToLower().Equals(_authConfigOptions.Authority.Trim().ToLower()))
                {
                    tasks.Add(Task.Run(() =>
                    {
                        try
                        {
                            // BrokerDns must be an absolute URI; otherwise the Uri constructor
                            // throws and the catch below counts it as a failure.
                            var client = transportFactory.CreateMessengerClient(new Uri(connection.BrokerDns), () => _accessTokenGenerator.GetToken(cloudlinkAgentId));
                            return Task.FromResult(client.ExchangeMessages(protoMessage));
                        }
                        catch (Exception ex)
                        {
                            // Interlocked is needed because the tasks run on pool threads and may
                            // increment the shared counter at the same moment.
                            System.Threading.Interlocked.Increment(ref failed);
                            _logger.LogError($"Error while broadcasting request to broker {connection.BrokerDns} for  node id - {connection.NodeId} {Environment.NewLine}  Error details - {ex.Message} - {ex.StackTrace}");
                            // The faulted task makes Task.WhenAll below rethrow this exception
                            // once every other send has finished.
                            return Task.FromException<ProtoMessage>(ex);
                        }
                    }));
                }
            }

            await Task.WhenAll(tasks);
            _logger.LogInformation($"Total failed request {failed}");
        }

        private CloudLinkTransportFactory CreateTransportFactory()
        {
            // A new factory is created for each broadcast and shared by all of its tasks, and its
            // certificate store configuration is supplied through the callback.
            var transportFactory = new CloudLinkTransportFactory(() => CloudLinkTransportUtils.CreateDefaultCertificateStoreConfiguration());
            return transportFactory;
        }

    }
}
