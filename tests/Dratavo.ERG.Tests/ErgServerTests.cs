using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.ERG.Tests
{
    public class ErgServerTests : IClassFixture<ErgServer>
    {
        private readonly ErgServer _server;

        public ErgServerTests(ErgServer server)
        {
            _server = server;
        }

        [Fact]
        public void ServerStartsOn127001()
        {
            Assert.Contains("DRATAVO surf ERG: Server running on port " + _server.Port + " at address 127.0.0.1.", _server.Output);
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _server.Port);
                Assert.True(client.Connected);
            }
        }

        [Fact]
        public void InternalApiHandsOutPublicKeyAndCompletesSessionKeyExchange()
        {
            var device = new ErgDevice(_server.Port);

            string publicKey = device.GetPublicKey();
            string status = device.ExchangeSessionKey(publicKey);

            Assert.Matches("^[A-Za-z0-9+/=]{172};AQAB$", publicKey);
            Assert.Equal("HTTP/1.1 200 - OK", status);
            Assert.True(Guid.TryParse(device.Token, out _));
        }

        [Fact]
        public void SessionKeyExchangeWithoutSessionKeyIsUnauthorized()
        {
            var device = new ErgDevice(_server.Port);

            byte[] answer = device.Exchange(Encoding.ASCII.GetBytes("GET http://server.com/ipv HTTP/1.1\r\nipaddress: 127.0.0.1\r\n\r\n"));

            Assert.Equal("HTTP/1.1 401 - Unauthorized\r\n\r\n", Encoding.ASCII.GetString(answer));
        }

        [Theory]
        [InlineData("known-device", "HTTP/1.1 200 - OK")]
        [InlineData("no-such-device", "HTTP/1.1 401 - Unauthorized")]
        [InlineData("disabled-device", "HTTP/1.1 401 - Unauthorized")]
        [InlineData("unenrolled-device", "HTTP/1.1 401 - Unauthorized")]
        public void AuthenticationHandlerAdmitsOnlyEnabledEnrolledDevices(string deviceId, string expected)
        {
            var device = new ErgDevice(_server.Port);

            Assert.Equal(expected, device.Register(deviceId).Trim());
        }

        [Fact]
        public void ServerWithoutBufferSizeSettingAdmitsDevice()
        {
            using (var server = new ErgServer("BufferSize"))
            {
                var device = new ErgDevice(server.Port);

                Assert.Equal("HTTP/1.1 200 - OK", device.Register("known-device").Trim());
            }
        }

        [Fact]
        public void RequestWithoutSessionIsDropped()
        {
            var device = new ErgDevice(_server.Port);

            byte[] answer = device.Exchange(Encoding.ASCII.GetBytes(Guid.NewGuid() + "GET http://127.0.0.1/ HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));

            Assert.Empty(answer);
        }

        [Fact]
        public async Task PlainHttpRequestReachesLocalServerAndAnswerComesBack()
        {
            var target = new TcpListener(IPAddress.Loopback, 0);
            target.Start();
            int port = ((IPEndPoint)target.LocalEndpoint).Port;
            Task<string> received = Task.Run(() =>
            {
                using (Socket socket = target.AcceptSocket())
                {
                    string request = ReadUntil(socket, "\r\n\r\n");
                    socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello"));
                    return request;
                }
            });
            var device = new ErgDevice(_server.Port);
            Assert.Equal("HTTP/1.1 200 - OK", device.Register("known-device").Trim());

            string answer = device.Decrypt(device.Exchange(device.Encrypt(
                "GET http://127.0.0.1:" + port + "/hello HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\n\r\n")));

            string request = await received.WaitAsync(TimeSpan.FromSeconds(20));
            target.Stop();
            Assert.StartsWith("GET /hello HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\n", request);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", answer);
            Assert.EndsWith("\r\n\r\nhello", answer);
        }

        [Fact]
        public async Task PostBodyWithBlankLineReachesLocalServerWhole()
        {
            var target = new TcpListener(IPAddress.Loopback, 0);
            target.Start();
            int port = ((IPEndPoint)target.LocalEndpoint).Port;
            const string body = "part one\r\n\r\npart two";
            Task<string> received = Task.Run(() =>
            {
                using (Socket socket = target.AcceptSocket())
                {
                    string request = ReadUntil(socket, "part two");
                    socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
                    return request;
                }
            });
            var device = new ErgDevice(_server.Port);
            Assert.Equal("HTTP/1.1 200 - OK", device.Register("known-device").Trim());

            device.Exchange(device.Encrypt(
                "POST http://127.0.0.1:" + port + "/form HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nContent-Length: " + body.Length + "\r\n\r\n" + body));

            string request = await received.WaitAsync(TimeSpan.FromSeconds(20));
            target.Stop();
            Assert.EndsWith("\r\n\r\n" + body, request);
        }

        [Fact]
        public async Task ConnectTunnelCarriesBytesBothWays()
        {
            var target = new TcpListener(IPAddress.Loopback, 0);
            target.Start();
            int port = ((IPEndPoint)target.LocalEndpoint).Port;
            Task<string> received = Task.Run(() =>
            {
                using (Socket socket = target.AcceptSocket())
                {
                    string data = ReadUntil(socket, "ping");
                    socket.Send(Encoding.ASCII.GetBytes("pong"));
                    System.Threading.Thread.Sleep(500);
                    return data;
                }
            });
            var device = new ErgDevice(_server.Port);
            Assert.Equal("HTTP/1.1 200 - OK", device.Register("known-device").Trim());

            using (Socket tunnel = device.Connect())
            {
                tunnel.Send(device.Encrypt("CONNECT 127.0.0.1:" + port + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\n\r\n"));
                Assert.Equal("HTTP/1.1 200 Connection Established\r\n\r\n", ReadUntil(tunnel, "\r\n\r\n"));

                tunnel.Send(Encoding.ASCII.GetBytes("ping"));
                Assert.Equal("pong", ReadUntil(tunnel, "pong"));
            }
            string data = await received.WaitAsync(TimeSpan.FromSeconds(20));
            target.Stop();
            Assert.Equal("ping", data);
        }

        private static string ReadUntil(Socket socket, string end)
        {
            socket.ReceiveTimeout = 20000;
            var text = new StringBuilder();
            var buffer = new byte[4096];
            while (!text.ToString().Contains(end))
            {
                int read = socket.Receive(buffer);
                if (read == 0)
                    break;
                text.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            return text.ToString();
        }
    }
}
