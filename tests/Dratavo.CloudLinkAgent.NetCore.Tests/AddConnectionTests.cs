using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Xunit;

namespace Dratavo.CloudLinkAgent.NetCore.Tests;

/// <summary>
/// The admin utility's Add-connection step: the pasted configuration JSON is turned into a stored
/// connection through the management server's token, configure and metadata endpoints (an
/// HttpListener on 127.0.0.1 plays the server).
/// </summary>
public class AddConnectionTests
{
    private static (HttpListener listener, string root) StartServer(Func<HttpListenerContext, string, string> answer)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                var reply = answer(context, body);
                var bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return (listener, root);
    }

    private static string PastedConfiguration(string root) => JsonSerializer.Serialize(new
    {
        id = 7, isActive = true, agentName = "site-a", agentClientId = "client-1", agentClientSecret = "secret-1",
        application = "Connect", authorizationEndpoint = root + "token", configurationEndpoint = root + "api/CloudLinkAgent", scope = "CloudLinkAgent"
    });

    [Fact]
    public async Task PrepareConfiguration_OnboardsAgentWithServer()
    {
        string sentIdentifier = null, sentSigning = null;
        var (listener, root) = StartServer((context, body) =>
        {
            var path = context.Request.Url.AbsolutePath;
            if (path == "/token")
                return body.Contains("client_secret=secret-1") ? "{\"access_token\":\"tok\"}" : null;
            Assert.Equal("Bearer tok", context.Request.Headers["Authorization"]);
            if (context.Request.HttpMethod == "PUT")
            {
                var request = JsonDocument.Parse(body).RootElement;
                sentIdentifier = request.GetProperty("claIdentifier").GetString();
                sentSigning = request.GetProperty("signatureValidationCertificate").GetString();
                return JsonSerializer.Serialize(new { Result = new { id = 7, name = "site-a", claIdentifier = sentIdentifier, brokerEndpoint = "https://broker:5001", metadataEndpoint = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/api/CloudLinkAgent/metadata" } });
            }
            return JsonSerializer.Serialize(new { Result = new { signatureValidationCertificate = sentSigning, encryptionCertificate = sentSigning, encryptionConfigurationIdentifier = "enc-1" } });
        });
        using (listener)
        {
            var configuration = await CloudLinkAgentSetup.PrepareConfiguration(PastedConfiguration(root));

            Assert.Equal(sentIdentifier, configuration.AgentIdentifier);
            Assert.Equal("site-a", configuration.AgentName);
            Assert.Equal("https://broker:5001", configuration.BrokerEndpoint);
            // The agent keeps the private key of the certificate whose public part it sent.
            using var signing = new X509Certificate2(Convert.FromBase64String(configuration.AgentSigningCertificate), configuration.AgentSigningCertificatePassword);
            Assert.True(signing.HasPrivateKey);
            Assert.Equal(sentSigning, Convert.ToBase64String(signing.Export(X509ContentType.Cert)));
            Assert.True(configuration.Certificates.ContainsKey("enc-1"));
            Assert.NotNull(configuration.GetCryptographyCertificates());
        }
    }

    [Fact]
    public async Task PrepareConfiguration_RejectedCredentialsFail()
    {
        var (listener, root) = StartServer((context, body) =>
        {
            context.Response.StatusCode = 401;
            return null;
        });
        using (listener)
        {
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => CloudLinkAgentSetup.PrepareConfiguration(PastedConfiguration(root)));
        }
    }
}
