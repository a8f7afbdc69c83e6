using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Service;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Xunit;

namespace Dratavo.SurfBrowser.Tests
{
    /// <summary>
    /// The local proxy the browser's traffic goes through: hosts of the gateway list are sent,
    /// encrypted with the session key, to the ERG server (here a listener on 127.0.0.1).
    /// </summary>
    [Collection("Surf")]
    public class LocalProxyTests
    {
        /// <summary>
        /// The token is sent in plain text ahead of the encrypted request.
        /// </summary>
        private const string Token = "token-1";
        private readonly SurfFixture surf;
        private readonly CryptoService crypto;

        public LocalProxyTests(SurfFixture surf)
        {
            this.surf = surf;
            crypto = new CryptoService(surf.Get<ITraceLogger>());
        }

        [Fact]
        public async Task RequestForGatewayHostIsForwardedEncryptedToTheErgServer()
        {
            // Port 0 lets the OS pick a free port.
            using var erg = new TcpListener(IPAddress.Loopback, 0);
            erg.Start();
            StartProxy(erg, "erg.example");

            var ergSide = Task.Run(async () =>
            {
                using var server = await erg.AcceptTcpClientAsync();
                var stream = server.GetStream();
                var received = await ReadSomeAsync(stream);
                // The ERG side strips the plain token prefix and decrypts the rest with the
                // session key.
                var request = Encoding.UTF8.GetString(crypto.ReadyForDecrypt(received.Skip(Token.Length).ToArray()));
                var reply = crypto.ReadyForEncrypt(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nhi"), null, false);
                await stream.WriteAsync(reply);
                // The token is ASCII, so its 7 characters are 7 bytes and Token.Length marks the
                // split.
                return (Encoding.UTF8.GetString(received, 0, Token.Length), request);
            });

            var response = await SendThroughProxyAsync("GET http://erg.example/hello HTTP/1.1\r\nHost: erg.example\r\n\r\n");
            // The 10-second cap turns a stalled proxy into a failed test instead of a hung one.
            var (token, requestAtErg) = await ergSide.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(Token, token);
            Assert.StartsWith("GET http://erg.example/hello HTTP/1.1", requestAtErg);
            // The body arrives at the browser side already decrypted.
            Assert.EndsWith("\r\n\r\nhi", response);
        }

        [Fact]
        public async Task HostOutsideTheGatewayListIsForwardedDirectlyInPlainText()
        {
            using var erg = new TcpListener(IPAddress.Loopback, 0);
            using var web = new TcpListener(IPAddress.Loopback, 0);
            erg.Start();
            web.Start();
            StartProxy(erg, "erg.example");
            // This second listener stands for a web server that is not on the gateway list.
            var webPort = ((IPEndPoint)web.LocalEndpoint).Port;

            var webSide = Task.Run(async () =>
            {
                using var server = await web.AcceptTcpClientAsync();
                var received = Encoding.UTF8.GetString(await ReadSomeAsync(server.GetStream()));
                await server.GetStream().WriteAsync(Encoding.UTF8.GetBytes("HTTP/1.1 204 No Content\r\n\r\n"));
                return received;
            });

            var response = await SendThroughProxyAsync($"GET http://127.0.0.1:{webPort}/plain HTTP/1.1\r\nHost: 127.0.0.1:{webPort}\r\n\r\n");

            Assert.StartsWith($"GET http://127.0.0.1:{webPort}/plain HTTP/1.1", await webSide.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.StartsWith("HTTP/1.1 204", response);
            // Plain forwarding must leave the ERG listener without a connection.
            Assert.False(erg.Pending());
        }

        [Fact]
        public void ResponsesTogetherOver16KbAreDecryptedWhole()
        {
            // This test does not call StartProxy, so it sets the same 16-byte key (bytes 1 to 16)
            // itself.
            ErgSettingsProvider.SessionKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var part = Encoding.UTF8.GetBytes(new string('a', 10000));
            // Two separately encrypted 10000-byte parts make 20000 plain bytes, above 16 KB
            // (16384).
            var response = crypto.ReadyForEncrypt(part, null, false).Concat(crypto.ReadyForEncrypt(part, null, false)).ToArray();

            Assert.Equal(part.Concat(part), crypto.ReadyForDecrypt(response));
        }

        private void StartProxy(TcpListener erg, string gatewayHost)
        {
            var ergPort = ((IPEndPoint)erg.LocalEndpoint).Port;
            // The payload routes only gatewayHost through the ERG listener's port.
            surf.Get<ISurfPayloadService>().SetPayloadConfig(
                "{\"CvPayloadList\":{\"ProxySettings\":{\"Enabled\":true,\"DeviceID\":\"device-1\",\"GatewaySettings\":{\"Enabled\":true,\"GatewayIp\":\"127.0.0.1\",\"GatewayPort\":" + ergPort + ",\"GatewayRoutingUrls\":[\"" + gatewayHost + "\"]}}}}");
            var proxyClient = surf.Get<IProxyClient>();
            proxyClient.SetProxyConfiguration();
            Assert.True(proxyClient.IsProxySettingsEnabled());
            // Key and token are static, so every test sets them again and none depends on test
            // order.
            ErgSettingsProvider.SessionKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            ErgSettingsProvider.Token = Token;

            // LocalProxyPort is static and stays nonzero once set, so the proxy is started only
            // once per process and later tests reuse it.
            if (ErgSettingsProvider.LocalProxyPort == 0)
            {
                // A free port is found by binding port 0 and then releasing it, so the proxy can
                // bind that port.
                using var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                ErgSettingsProvider.LocalProxyPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The proxy is not awaited. SendThroughProxyAsync retries the connect until it
                // listens.
                _ = surf.Get<IProxyServer>().StartAsync();
            }
        }

        private static async Task<string> SendThroughProxyAsync(string request)
        {
            using var client = new TcpClient();
            // Attempts 0 to 49 fail quietly with 100 ms pauses, about 5 s in all. The 51st failure
            // propagates because the filter is false.
            for (var attempt = 0; !client.Connected; attempt++)
            {
                try
                {
                    await client.ConnectAsync(IPAddress.Loopback, ErgSettingsProvider.LocalProxyPort);
                }
                catch (SocketException) when (attempt < 50)
                {
                    await Task.Delay(100);
                }
            }

            var stream = client.GetStream();
            await stream.WriteAsync(Encoding.UTF8.GetBytes(request));
            return Encoding.UTF8.GetString(await ReadSomeAsync(stream));
        }

        private static async Task<byte[]> ReadSomeAsync(NetworkStream stream)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // A single read returns whatever arrives first, up to 8192 bytes, and is cancelled
            // after 10 s.
            var buffer = new byte[8192];
            var read = await stream.ReadAsync(buffer, timeout.Token);
            return buffer.Take(read).ToArray();
        }
    }
}
