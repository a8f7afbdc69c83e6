// Stands in for SyslogNet.Client's transports: ISyslogMessageSender and the UDP, TCP and TLS-over-TCP
// senders. UDP sends one datagram per message; TCP and TLS frame each message by octet counting
// (RFC 6587 section 3.4.1, RFC 5425: "LEN SP MSG").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SyslogNet.Client.Serialization;

namespace SyslogNet.Client.Transport
{
    public interface ISyslogMessageSender : IDisposable
    {
        Task SendAsync(IEnumerable<SyslogMessage> messages, ISyslogMessageSerializer serializer);
    }

    public class SyslogUdpSender : ISyslogMessageSender
    {
        private readonly UdpClient udpClient;

        public SyslogUdpSender(string hostname, int port)
        {
            udpClient = new UdpClient();
            udpClient.Connect(hostname, port);
        }

        public async Task SendAsync(IEnumerable<SyslogMessage> messages, ISyslogMessageSerializer serializer)
        {
            foreach (var message in messages)
            {
                using var buffer = new MemoryStream();
                serializer.Serialize(message, buffer);
                await udpClient.SendAsync(buffer.GetBuffer(), (int)buffer.Length).ConfigureAwait(false);
            }
        }

        public void Dispose() => udpClient.Dispose();
    }

    public class SyslogTcpSender : ISyslogMessageSender
    {
        private readonly string hostname;
        private readonly int port;
        protected TcpClient tcpClient;
        protected Stream transportStream;

        public SyslogTcpSender(string hostname, int port, bool shouldAutoConnect = true)
        {
            this.hostname = hostname;
            this.port = port;
            if (shouldAutoConnect)
            {
                Connect();
            }
        }

        protected virtual int Timeout => 0;

        public void Connect()
        {
            tcpClient?.Dispose();
            tcpClient = new TcpClient { SendTimeout = Timeout, ReceiveTimeout = Timeout };
            if (Timeout > 0)
            {
                if (!tcpClient.ConnectAsync(hostname, port).Wait(Timeout))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
            }
            else
            {
                tcpClient.Connect(hostname, port);
            }

            transportStream = CreateTransportStream(tcpClient.GetStream(), hostname);
        }

        protected virtual Stream CreateTransportStream(NetworkStream networkStream, string host) => networkStream;

        public async Task SendAsync(IEnumerable<SyslogMessage> messages, ISyslogMessageSerializer serializer)
        {
            if (transportStream == null)
            {
                Connect();
            }

            // Every message is always octet-counted ("LEN SP MSG"), with no way to pick the
            // framing. SyslogNet.Client's TCP sender can also be set to non-transparent framing.
            using var frames = new MemoryStream();
            foreach (var message in messages)
            {
                using var body = new MemoryStream();
                serializer.Serialize(message, body);
                var prefix = Encoding.ASCII.GetBytes(body.Length + " ");
                frames.Write(prefix, 0, prefix.Length);
                body.WriteTo(frames);
            }

            await transportStream.WriteAsync(frames.GetBuffer(), 0, (int)frames.Length).ConfigureAwait(false);
            await transportStream.FlushAsync().ConfigureAwait(false);
        }

        public void Dispose()
        {
            transportStream?.Dispose();
            tcpClient?.Dispose();
        }
    }

    public class SyslogEncryptedTcpSender : SyslogTcpSender
    {
        private readonly int timeout;
        private readonly bool ignoreTLSChainErrors;

        public SyslogEncryptedTcpSender(string hostname, int port, int timeout = System.Threading.Timeout.Infinite, bool ignoreChainErrors = false)
            : base(hostname, port, false)
        {
            this.timeout = timeout;
            ignoreTLSChainErrors = ignoreChainErrors;
            Connect();
        }

        protected override int Timeout => timeout;

        protected override Stream CreateTransportStream(NetworkStream networkStream, string host)
        {
            var sslStream = new SslStream(networkStream, false, ValidateServerCertificate);
            // Throws AuthenticationException when the handshake or the server certificate fails.
            sslStream.AuthenticateAsClient(host);
            return sslStream;
        }

        private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            return ignoreTLSChainErrors && sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors;
        }
    }
}
