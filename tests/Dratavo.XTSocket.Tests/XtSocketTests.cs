/*
 * Runs an in-process consumer against producer processes supplied by the ProducerProcesses
 * fixture, over Unix domain sockets in its SocketDirectory. Each test builds its own consumer and,
 * where it needs one, connects to the open producer using the signature found by discovery.
 * Replies come back from awaited calls. Events and messages reach a Listener, whose completion
 * sources and queue let the tests wait on them with timeouts. Further tests cover refusals on
 * trust, raw length-prefixed framing and binding the socket for a program ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Error.Base;
using Dratavo.XTSocket.Error.Authentication;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Services.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.XTSocket.Tests;

public class XtSocketTests(ProducerProcesses producers) : IClassFixture<ProducerProcesses>
{
    /// <summary>
    /// Each call builds a new service provider, so tests share no consumer state.
    /// </summary>
    private static IXtSocket CreateConsumer() => new ServiceCollection()
        .AddLogging()
        .AddXtSockConsumerServices()
        .BuildServiceProvider()
        .GetRequiredService<IXtSocket>();

    private static async Task<Ipc.Interfaces.Ipc> ConnectToOpenProducer(IXtSocket consumer)
    {
        var sockets = await consumer.DiscoverAsync();
        // Single throws if discovery lists the open producer either zero times or more than once.
        // Its Sig is passed on so that the connection pins that fingerprint.
        var socket = sockets.Single(s => s.ProgramId == ProducerProcesses.OpenProgId);
        return await consumer.ConnectAsync(socket.ProgramId, socket.Sig);
    }

    [Fact]
    public async Task ConsumerAndProducerProcessesExchangeInitSubscribeRequestDataAndMessage()
    {
        var consumer = CreateConsumer();
        var ipc = await ConnectToOpenProducer(consumer);
        var listener = new Listener();

        // AnalyticsFeature.Init returns true only when this key is present, and the reply carries
        // that boolean as "True".
        var init = await ipc.InitAsync(new JObject { ["PluginHostApplication"] = "agent" });
        // Subscribing to "webvisit" leads AnalyticsFeature.StartEvent to send an event with a url
        // for that topic.
        var subscribe = await ipc.RegisterXtsListenerAsync(listener, new List<string> { "webvisit" });
        var data = await ipc.RequestDataAsync(new List<Request> { new("battery") });
        await ipc.SendMessageAsync("hello");

        Assert.Equal("True", init.value);
        Assert.Equal(1, subscribe.status);
        // 87 is the fixed battery value that AnalyticsFeature.GetData returns.
        Assert.Equal(87, data["battery"].GetValue());
        // The event is sent from a Task.Run on the producer side, so it can come after the calls
        // above return. It is awaited with a timeout rather than assumed to have arrived.
        var webVisit = await listener.Event.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
        Assert.Equal("webvisit", webVisit.key);
        Assert.Equal("https://example.test/", JObject.Parse(webVisit.value)["url"]!.ToString());
        // OnMessageReceived prefixes "echo:" to the text, so "hello" comes back as "echo:hello".
        var echo = await listener.Message.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
        Assert.Equal("echo:hello", echo.value);
        Assert.True(ipc.Disconnect());
    }

    [Fact]
    public async Task ConsumerRefusesAProducerItCannotTrust()
    {
        var consumer = CreateConsumer();

        // A fingerprint that does not match the producer is refused.
        await Assert.ThrowsAsync<SignatureMismatchException>(
            () => consumer.ConnectAsync(ProducerProcesses.OpenProgId, "00AA"));
        // Without a pinned fingerprint a Dratavo certificate is required, which no Linux process has.
        await Assert.ThrowsAsync<SignatureMismatchException>(
            () => consumer.ConnectAsync(ProducerProcesses.OpenProgId));
        // An unknown program ID gives null instead of an exception.
        Assert.Null(await consumer.ConnectAsync("xtstest.nobody"));
    }

    [Fact]
    public async Task ProducerWithAuthenticationRefusesAnUnsignedConsumer()
    {
        var consumer = CreateConsumer();

        await Assert.ThrowsAsync<SignatureMismatchException>(
            () => consumer.ConnectAsync(ProducerProcesses.SecureProgId, "00AA"));
        // Discovery leaves out the producer that requires authentication.
        var sockets = await consumer.DiscoverAsync();
        Assert.Contains(sockets, s => s.ProgramId == ProducerProcesses.OpenProgId);
        Assert.DoesNotContain(sockets, s => s.ProgramId == ProducerProcesses.SecureProgId);
    }

    [Fact]
    public async Task RequestDataAnswersEveryKeyOnItsOwn()
    {
        var ipc = await ConnectToOpenProducer(CreateConsumer());

        // "$.device.name" picks the name out of the device object. "weather" makes GetData throw
        // InvalidFeatureException, which is reported on that key alone while the other keys still
        // get their values.
        var data = await ipc.RequestDataAsync(new List<Request> { new("$.device.name"), new("weather"), new("battery") });

        Assert.Equal("laptop", data["$.device.name"].GetValue());
        Assert.Equal((long)XTSStatus.INVALID_FEATURE, data["weather"].status);
        Assert.Equal(87, data["battery"].GetValue());
        ipc.Disconnect();
    }

    [Fact]
    public async Task SubKeyOfAFailedFeatureCarriesTheFeatureError()
    {
        var ipc = await ConnectToOpenProducer(CreateConsumer());

        var data = await ipc.RequestDataAsync(new List<Request> { new("$.weather.today") });

        // A path into a feature that fails takes that feature's INVALID_FEATURE status.
        Assert.Equal((long)XTSStatus.INVALID_FEATURE, data["$.weather.today"].status);
        ipc.Disconnect();
    }

    [Fact]
    public async Task MessageWithRecipientsReachesOnlyThoseListed()
    {
        var ipc = await ConnectToOpenProducer(CreateConsumer());
        var listener = new Listener();
        // Registering with no topics still attaches the listener, so messages reach it.
        await ipc.RegisterXtsListenerAsync(listener, new List<string>());
        var seen = new List<string>();
        // Take with the token throws OperationCanceledException after 10 seconds, which fails the
        // test instead of hanging it.
        void WaitFor(string text)
        {
            using var cts = new CancellationTokenSource(System.TimeSpan.FromSeconds(10));
            while (!seen.Contains(text)) seen.Add(listener.Messages.Take(cts.Token));
        }

        // The feature echoes "to:X" only to recipient X. This consumer is addressed as "xts:"
        // followed by this process ID, so only the second echo should reach it.
        await ipc.SendMessageAsync("to:xts:0");
        await ipc.SendMessageAsync("to:xts:" + System.Environment.ProcessId);
        WaitFor("echo:to:xts:" + System.Environment.ProcessId);
        await ipc.SendMessageAsync("hello");
        // Waiting for the later echoes gives the echo addressed to xts:0 time to arrive here if it
        // were wrongly delivered.
        WaitFor("echo:hello");

        Assert.DoesNotContain("echo:to:xts:0", seen);
        ipc.Disconnect();
    }

    [Fact]
    public async Task ValidationReplyTellsThatTheProducerDoesNotValidate()
    {
        var ipc = await ConnectToOpenProducer(CreateConsumer());

        // The producers here never switch data validation on.
        var reply = await ipc.IsValidationEnabledAsync();

        // This value is lowercase, unlike the "True" from init.
        Assert.Equal("false", reply.value);
        ipc.Disconnect();
    }

    [Fact]
    public void LengthPrefixArrivingInPiecesIsReadWhole()
    {
        using var socket = new System.Net.Sockets.Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        // The socket file name is "net.dratavo." followed by the program ID.
        socket.Connect(new UnixDomainSocketEndPoint(System.IO.Path.Combine(producers.SocketDirectory, "net.dratavo." + ProducerProcesses.OpenProgId)));
        var query = System.Text.Encoding.UTF8.GetBytes("{\"id\":\"1\",\"type\":\"GetMetadata\"}");
        var prefix = new byte[4];
        // The length goes in four big-endian bytes. This 31-byte query gives 00 00 00 1F.
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(prefix, query.Length);

        // Sending half of the prefix and then pausing 200 ms makes the producer likely to read it
        // on its own. The rest of the prefix and the query follow in one send.
        socket.Send(prefix[..2]);
        Thread.Sleep(200);
        socket.Send([.. prefix[2..], .. query]);
        socket.ReceiveTimeout = 10000;

        // Getting more than four bytes back means a framed reply came, so the split prefix was put
        // back together.
        Assert.True(socket.Receive(new byte[4096]) > 4);
    }

    [Fact]
    public async Task ProgramIdIsTakenOnlyWhileItsProducerRuns()
    {
        // Binding the program ID of a producer that is running fails with AddressInUseException.
        await Assert.ThrowsAsync<AddressInUseException>(() => RunInProcessProducer(ProducerProcesses.OpenProgId));

        // A socket file left behind by a producer that has gone is taken over.
        var stalePath = System.IO.Path.Combine(producers.SocketDirectory, "net.dratavo.xtstest.stale");
        // Disposing a bound Unix socket leaves its file on disk with nothing listening, the same
        // as a producer that has exited.
        using (var stale = new System.Net.Sockets.Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
        {
            stale.Bind(new UnixDomainSocketEndPoint(stalePath));
        }

        await RunInProcessProducer("xtstest.stale");
    }

    /// <summary>
    /// Runs a producer in this process for a second, then stops it.
    /// </summary>
    private static async Task RunInProcessProducer(string progId)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddXtSockProducerServices(builder =>
        {
            builder.AddIFeature<AnalyticsFeature>();
            builder.AddSocketDetails(new SocketConfig(progId, "localhost", "desktop"));
            builder.AdvertisePlugins(new List<Plugin>());
        });
        await using var provider = services.BuildServiceProvider();
        var host = provider.GetRequiredService<IXtsHostService>();
        // After one second the token cancels RunAsync. The resulting TaskCanceledException is
        // swallowed, but a bind failure such as AddressInUseException still reaches the caller.
        using var cts = new CancellationTokenSource(System.TimeSpan.FromSeconds(1));
        try
        {
            // Once bound, RunAsync ends only by cancellation.
            await host.RunAsync(cts.Token);
        }
        catch (TaskCanceledException)
        {
        }
        finally
        {
            // Stop runs even when RunAsync throws, so the host is shut down before the provider is
            // disposed.
            host.Stop();
        }
    }

    private sealed class Listener : XTSockListener
    {
        /// <summary>
        /// Only the first event completes this, because TrySetResult ignores any later results.
        /// </summary>
        public TaskCompletionSource<XTSResponse> Event { get; } = new();
        public TaskCompletionSource<XTSResponse> Message { get; } = new();
        /// <summary>
        /// Unlike Message, this queue keeps every message value in the order received.
        /// </summary>
        public System.Collections.Concurrent.BlockingCollection<string> Messages { get; } = new();

        public void OnEvent(string from, XTSResponse data) => Event.TrySetResult(data);

        public void OnMessage(string from, XTSResponse message)
        {
            Message.TrySetResult(message);
            Messages.Add(message.value);
        }

        public void OnDisconnected(string packageName)
        {
        }
    }
}
