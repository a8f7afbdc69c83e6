using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.Orchestration;
using Dratavo.CloudLink.Broker.Utils;
using Xunit;

namespace Dratavo.CloudLink.Broker.Tests;

/// <summary>
/// The orchestration module reads its endpoints from SQL Server when it starts, so its controller
/// is called here as the module wires it, against a local orchestration service.
/// </summary>
public sealed class OrchestrationTests
{
    [Fact]
    public async Task DiscoverGoesToTheConfiguredEndpointWithTheServiceToken()
    {
        var port = BrokerEnvironment.FreePort();
        using var service = new HttpListener();
        service.Prefixes.Add($"http://127.0.0.1:{port}/");
        service.Start();
        var serving = Task.Run(async () =>
        {
            // Serves exactly two requests, the token and then the discovery. Anything else gets
            // 403 with an empty body.
            for (var i = 0; i < 2; i++)
            {
                var context = await service.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // A token is issued only for the password grant with the configured user.
                // Discovery answers only when that token is presented.
                string answer = context.Request.Url!.AbsolutePath switch
                {
                    "/token" when body.Contains("grant_type=password") && body.Contains("username=orchestrator") => "{\"access_token\":\"service-token\"}",
                    "/agents/agent7/discover" when context.Request.Headers["Authorization"] == "Bearer service-token" => "{\"BrokerEndpoint\":\"https://broker.example:8443\"}",
                    _ => null,
                };
                context.Response.StatusCode = answer == null ? 403 : 200;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer ?? ""));
                context.Response.Close();
            }
        });

        // {0} in DiscoveryEndpoint takes the agent id, giving /agents/agent7/discover.
        var configuration = new OrchestrationConfiguration
        {
            AuthorizationEndpoint = $"http://127.0.0.1:{port}/token",
            DiscoveryEndpoint = $"http://127.0.0.1:{port}/agents/{{0}}/discover",
            UserName = "orchestrator",
            ClientId = "broker",
            TokenCacheTimeoutSeconds = 300,
        };
        // Built over an empty configuration; the endpoints come only from the object above.
        var extensions = new Abstractions.ConfigurationExtensions(new ConfigurationBuilder().Build(),
            new DecryptionExtension(Options.Create(new CloudParameterStoreConfiguration())), null);
        var controller = new OrchestrationController(configuration, new OrchestrationProxy(configuration, extensions));

        var result = await controller.Discover("agent7");

        Assert.Equal("https://broker.example:8443", result.BrokerEndpoint);
        // Completes only after both requests were served.
        await serving;
    }
}
