using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using Xunit;

namespace Dratavo.Comm.Tests;

/// <summary>
/// An adapter's ConnectClient and the transaction engine's ConnectServer over TLS with mutual
/// certificates on 127.0.0.1, validated as ProtocolAdapterServer and NetworkConnection do.
/// </summary>
public class ConnectTlsTests
{
    /// <summary>
    /// One bound for every wait, so a failed handshake or a lost reply fails the test instead of
    /// hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    [Fact]
    public async Task AdapterSendsMessageOverMutualTlsAndGetsTheReply()
    {
        var certs = new TestCertificates("Connect");
        int port = FreePort();
        var server = StartServer(certs, port, out _);
        // RunContinuationsAsynchronously keeps the test's continuation off the thread that
        // delivers the reply.
        var reply = new TaskCompletionSource<MessageFromServer>(TaskCreationOptions.RunContinuationsAsynchronously);
        MessageFactory.Register(typeof(MessageFromServer));
        // Registered before the client starts, so the reply cannot arrive before its handler
        // exists.
        MessageProcessorFactory.GlobalInstance.Register<MessageFromServer>(m => reply.TrySetResult(m), true);
        try
        {
            using var client = NewClient(certs.Root, certs.Client, port);
            var connected = new TaskCompletionSource<ICommConnection>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.OnConnectedToServer += (_, connection) => connected.TrySetResult(connection);
            client.Start();

            var link = await connected.Task.WaitAsync(Wait);
            // Proves the link really runs over TLS and did not fall back to a plain socket.
            Assert.True(link.DataLink.IsSecure());
            // The server echoes cid and ackid and prefixes mid with "ack ", which the asserts
            // below rely on.
            client.Send(new MessageFromPAtoMS { cid = "pa-1", mid = "paInfo", trids = [7], inputNgJson = "{\"body\":{}}", ackid = 3 });

            var answer = await reply.Task.WaitAsync(Wait);
            Assert.Equal("pa-1", answer.cid);
            Assert.Equal("ack paInfo", answer.aMessage);
            Assert.Equal(3u, answer.ackid);
            client.Stop();
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public async Task ClientWithUntrustedCertificateIsRefused()
    {
        var certs = new TestCertificates("Connect");
        var rogue = new TestCertificates("Rogue");
        int port = FreePort();
        var server = StartServer(certs, port, out var verdicts);
        try
        {
            // The client trusts the real root but presents a certificate issued by a different CA.
            using var client = NewClient(certs.Root, rogue.Client, port);
            // Sending as soon as the client is connected means a wrongly accepted client would
            // show up as "rogue" in received.
            client.OnConnectedToServer += (_, _) => client.Send(new MessageFromPAtoMS { cid = "rogue", mid = "paInfo", trids = [1], inputNgJson = "{}" });
            client.Start();

            // Polls until the server has judged at least one certificate, bounded by Wait.
            var deadline = DateTime.UtcNow + Wait;
            while (verdicts.IsEmpty && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
            }
            await Task.Delay(1500); // room for a message that should not come through

            Assert.NotEmpty(verdicts);
            // Every recorded verdict must be a rejection, including any retries by the client.
            Assert.DoesNotContain(true, verdicts);
            Assert.DoesNotContain("rogue", received);
            client.Stop();
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// xUnit creates a new class instance for each test, so this queue starts empty in every test.
    /// </summary>
    private readonly ConcurrentQueue<string> received = new();

    /// <summary>
    /// A ConnectServer as ProtocolAdapterServer builds it; it answers MessageFromPAtoMS on the same
    /// connection and records each client certificate verdict.
    /// </summary>
    private ConnectServer StartServer(TestCertificates certs, int port, out ConcurrentQueue<bool> verdicts)
    {
        var validator = new CertificateHandler($"Server@{port}");
        validator.AddCACertificate(certs.Root);
        var results = verdicts = new ConcurrentQueue<bool>();
        // Passes the validator's verdict through unchanged and records it, so a test can tell a
        // rejection from a connection that never arrived.
        RemoteCertificateValidationCallback recording = (sender, certificate, chain, errors) =>
        {
            bool ok = validator.ValidateCertificateIgnoreRemoteAddress(sender, certificate, chain, errors);
            results.Enqueue(ok);
            return ok;
        };

        MessageFactory.Register(typeof(MessageFromPAtoMS));
        MessageProcessorFactory.GlobalInstance.Register<MessageFromPAtoMS>(m =>
        {
            received.Enqueue(m.cid);
            // The reply goes back on the connection that carried the message.
            m.Connection.Send(new MessageFromServer { cid = m.cid, aMessage = "ack " + m.mid, ackid = m.ackid });
            return true;
        }, true);

        var server = new ConnectServer(port, certs.Server, recording);
        server.Start();
        return server;
    }

    private static ConnectClient NewClient(System.Security.Cryptography.X509Certificates.X509Certificate2 root,
        System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate, int port)
    {
        var verifier = new CertificateHandler("[Server 127.0.0.1] <- [Client pa-1]");
        verifier.AddCACertificate(root);
        return new ConnectClient(clientCertificate, "127.0.0.1", port, "pa-1", verifier.VerifyCertificateSpecifyRemoteAddressCallback("127.0.0.1"));
    }

    private static int FreePort()
    {
        // Port 0 lets the operating system choose a free port; the listener is stopped again so
        // ConnectServer can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
