using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.TelnoNex.TunnelService;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    public class TunnelServiceTests
    {
        // The shipped settings with the listen port swapped for a free one.
        private static HttpListener StartService(out string address)
        {
            // Port 0 lets the system pick a free port. The probe is stopped so the service can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var settings = Path.GetTempFileName();
            // Every occurrence of "8096" in the settings text is replaced.
            File.WriteAllText(settings, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Replace("8096", port.ToString()));
            var listener = Program.Start(settings);
            // The temporary settings file is deleted right after Start, so Start must have read it
            // by then.
            File.Delete(settings);
            address = $"ws://127.0.0.1:{port}/";
            return listener;
        }

        // A broken service fails the test instead of hanging it.
        private static CancellationToken Soon => new CancellationTokenSource(TimeSpan.FromSeconds(15)).Token;

        private static async Task<string> Exchange(ClientWebSocket client, string text)
        {
            await client.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, Soon);
            // A single receive: each reply is expected in one message of at most 4096 bytes.
            var buffer = new byte[4096];
            var reply = await client.ReceiveAsync(buffer, Soon);
            return Encoding.UTF8.GetString(buffer, 0, reply.Count);
        }

        [Fact]
        public async Task Chat_and_ssl_requests_are_tunnelled_both_ways()
        {
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Tunnel Test Root", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The root is marked as a certificate authority so it can sign the server certificate.
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var serverKey = RSA.Create(2048);
            var serverRequest = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            serverRequest.CertificateExtensions.Add(san.Build());
            using var issued = serverRequest.Create(ca, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(1), new byte[] { 1, 2, 3, 4 });
            // Re-loading through PFX gives a certificate with a private key that SslStream can use
            // as a server.
            using var server = X509CertificateLoader.LoadPkcs12(issued.CopyWithPrivateKey(serverKey).Export(X509ContentType.Pfx), null);

            // SslChannel checks the host's certificate against the trusted roots, so the test root is trusted for the test's span.
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            using var root = X509CertificateLoader.LoadCertificate(ca.RawData);
            roots.Add(root);
            var tls = new TcpListener(IPAddress.Loopback, 0);
            tls.Start();
            using var service = StartService(out var address);
            try
            {
                // The host accepts one connection, completes TLS, reads once and answers "pong:"
                // followed by what it read.
                var host = Task.Run(async () =>
                {
                    using var tcp = await tls.AcceptTcpClientAsync();
                    using var ssl = new SslStream(tcp.GetStream());
                    await ssl.AuthenticateAsServerAsync(server);
                    var buffer = new byte[64];
                    var n = await ssl.ReadAsync(buffer);
                    await ssl.WriteAsync(Encoding.ASCII.GetBytes("pong:" + Encoding.ASCII.GetString(buffer, 0, n)));
                });
                using var sslClient = new ClientWebSocket();
                // The ssl/host/port path makes the service open TLS to that host and relay between
                // it and the WebSocket.
                await sslClient.ConnectAsync(new Uri(address + $"ssl/127.0.0.1/{((IPEndPoint)tls.LocalEndpoint).Port}"), Soon);
                Assert.Equal("pong:ping", await Exchange(sslClient, "ping"));
                // Awaiting the host surfaces any failure on its side.
                await host;

                using var chatClient = new ClientWebSocket();
                await chatClient.ConnectAsync(new Uri(address + "chat?user=tester"), Soon);
                Assert.Contains("\"text\":\"You said: hi there\"", await Exchange(chatClient, "{\"text\":\"hi there\"}"));
            }
            finally
            {
                tls.Stop();
                // The root is removed in finally so the trust lasts only for the test.
                roots.Remove(root);
            }
        }

        [Fact]
        public async Task A_path_naming_no_channel_is_refused()
        {
            using var service = StartService(out var address);
            using var client = new ClientWebSocket();
            // This is needed to read the refusing HTTP status after the failed connect.
            client.Options.CollectHttpResponseDetails = true;

            // "telnet" names no channel, so the upgrade is refused with 400.
            await Assert.ThrowsAsync<WebSocketException>(() => client.ConnectAsync(new Uri(address + "telnet/127.0.0.1/23"), Soon));
            Assert.Equal(HttpStatusCode.BadRequest, client.HttpStatusCode);
        }
    }
}
