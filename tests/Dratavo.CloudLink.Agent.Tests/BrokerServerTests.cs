using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.GrpcServer;
using Dratavo.CloudLink.NetStandard;
using Dratavo.CloudLink.Server;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Json;
using Xunit;

namespace Dratavo.CloudLink.Agent.Tests
{
    public class BrokerServerTests
    {
        [Fact]
        public async Task StoppingTheServiceEndsItsReconnectLoop()
        {
            // The authorization server cannot be reached, so the service keeps reconnecting.
            var server = new BrokerServer(
                () => new Uri("https://127.0.0.1:1"),
                () => Task.FromException<AuthorizationTokenResponse>(new HttpRequestException("Connection refused")),
                new CloudLinkAgentBinarySerializer(new JsonBinarySerializer(), () => new Dictionary<string, CryptographyCertificates>()),
                new ServiceCollection().BuildServiceProvider(),
                new BrokerServerActions(),
                new CloudLinkTransportFactory(() => Array.Empty<CertificateStoreSearchConfiguration>()),
                NullLogger.Instance,
                new TransportConfigurationSection { DelayBetweenReconnects = TimeSpan.FromMilliseconds(100) },
                () => "node-1",
                () => new Dictionary<string, CloudLinkAgentConfigurationCertificates>());

            // The authorization call always fails, so StartAsync keeps retrying every 100 ms.
            // After 500 ms it must still be running.
            var running = server.StartAsync(CancellationToken.None);
            await Task.Delay(500);
            Assert.False(running.IsCompleted);

            await server.StopAsync(CancellationToken.None);

            // The 10 s bound turns a loop that ignores StopAsync into a failed assertion instead
            // of a hung test. Awaiting running afterwards rethrows any fault it ended with.
            Assert.Same(running, await Task.WhenAny(running, Task.Delay(TimeSpan.FromSeconds(10))));
            await running;
        }
    }
}
