using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.TelnoNex.TunnelService.Channels;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    public class TunnelChannelTests
    {
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static HttpListener Listen(out string prefix)
        {
            prefix = $"http://127.0.0.1:{FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return listener;
        }

        [Fact]
        public async Task WebSocket_client_chats_with_the_chat_channel()
        {
            using var listener = Listen(out var prefix);
            using var client = new ClientWebSocket();
            var connecting = client.ConnectAsync(new Uri(prefix.Replace("http", "ws") + "chat?user=tester"), CancellationToken.None);

            var context = await listener.GetContextAsync();
            using var channel = new ChatChannel(context) { SessionId = "s1" };
            await channel.ConnectAsync();
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            await connecting;

            await client.SendAsync(Encoding.UTF8.GetBytes("{\"text\":\"hi there\"}"), WebSocketMessageType.Text, true, CancellationToken.None);
            var buffer = new byte[4096];
            var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            await channel.WriteAsync(buffer, 0, received.Count);
            var count = await channel.ReadAsync(buffer, 0, buffer.Length);
            await socket.SendAsync(new ArraySegment<byte>(buffer, 0, count), WebSocketMessageType.Text, true, CancellationToken.None);

            var reply = await client.ReceiveAsync(buffer, CancellationToken.None);
            Assert.Contains("\"text\":\"You said: hi there\"", Encoding.UTF8.GetString(buffer, 0, reply.Count));
        }

        [Fact]
        public async Task Ssl_channel_exchanges_data_with_the_tls_host_named_in_the_url()
        {
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Tunnel Test Root", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var serverKey = RSA.Create(2048);
            var serverRequest = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            serverRequest.CertificateExtensions.Add(san.Build());
            using var issued = serverRequest.Create(ca, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(1), new byte[] { 1, 2, 3, 4 });
            using var server = X509CertificateLoader.LoadPkcs12(issued.CopyWithPrivateKey(serverKey).Export(X509ContentType.Pfx), null);

            // SslChannel checks the host's certificate against the trusted roots, so the test root is trusted for the test's span.
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            using var root = X509CertificateLoader.LoadCertificate(ca.RawData);
            roots.Add(root);
            try
            {
                var tls = new TcpListener(IPAddress.Loopback, 0);
                tls.Start();
                var tlsPort = ((IPEndPoint)tls.LocalEndpoint).Port;
                var host = Task.Run(async () =>
                {
                    using var tcp = await tls.AcceptTcpClientAsync();
                    using var ssl = new SslStream(tcp.GetStream());
                    await ssl.AuthenticateAsServerAsync(server);
                    var buffer = new byte[64];
                    var n = await ssl.ReadAsync(buffer);
                    await ssl.WriteAsync(Encoding.ASCII.GetBytes("pong:" + Encoding.ASCII.GetString(buffer, 0, n)));
                });

                using var listener = Listen(out var prefix);
                using var http = new HttpClient();
                var request = http.GetAsync(prefix + $"ssl/127.0.0.1/{tlsPort}");
                var context = await listener.GetContextAsync();

                var channel = new SslChannel(context);
                await channel.ConnectAsync();
                Assert.True(channel.IsConnected);
                await channel.WriteAsync(Encoding.ASCII.GetBytes("ping"), 0, 4);
                var reply = new byte[64];
                var count = await channel.ReadAsync(reply, 0, reply.Length);
                await host;
                channel.Dispose();
                context.Response.Close();
                tls.Stop();

                Assert.Equal("pong:ping", Encoding.ASCII.GetString(reply, 0, count));
                Assert.False(channel.IsConnected);
            }
            finally
            {
                roots.Remove(root);
            }
        }
    }
}
