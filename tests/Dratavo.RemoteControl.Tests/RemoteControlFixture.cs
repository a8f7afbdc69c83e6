using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Host;
using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web;
using Dratavo.XSight.Framework.Security.Clients;
using Dratavo.Tests.StandIns;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using Dratavo.XSight.Framework.Security.Models;

namespace Dratavo.RemoteControl.Tests;

/// <summary>
/// The host on 127.0.0.1 with the device-management stand-in (stubs/DeviceManagementServer) answering the devices' permissions, and a device host.
/// </summary>
public sealed class RemoteControlFixture : IDisposable
{
    /// <summary>
    /// This key signs the help-desk tokens in ConnectWebClientAsync and is also handed to the host
    /// as tokenSigningKey, so the host accepts those tokens.
    /// </summary>
    public const string SigningKey = "test-shared-service-token-signing-key-0123456789";
    /// <summary>
    /// Each device's RemoteControlPermissions is the long value of its RCPermissions flags.
    /// device-denied has RemoteControl and FileSupport but not ViewScreen.
    /// </summary>
    private readonly StandIn deviceManagement = new StandIn("DeviceManagementServer", $$"""
        {
          "Devices": {
            "device-denied": { "RemoteControlPermissions": {{(long)(RCPermissions.RemoteControl | RCPermissions.FileSupport)}} },
            "device-allowed": { "RemoteControlPermissions": {{(long)RCPermissions.ViewScreen}} },
            "device-routed": { "RemoteControlPermissions": {{(long)RCPermissions.ViewScreen}} }
          }
        }
        """);
    private readonly Service deviceHost = new Service();

    public RemoteControlFixture()
    {
        // The device host listens before the web host starts, so the endpoint named in HostList
        // already exists when an init arrives.
        DevicePort = StandIn.FreePort();
        // Protocol is set before Start so that every frame reaching the device host goes to
        // Device.
        deviceHost.Configuration.Protocol = Device;
        deviceHost.Start(new IPEndPoint(IPAddress.Loopback, DevicePort));

        WebPort = StandIn.FreePort();
        var settings = new NameValueCollection
        {
            ["listenHost"] = "127.0.0.1", ["listenPort"] = WebPort.ToString(), ["servicePath"] = "/rc/",
            ["mcConnectionId"] = "1", ["hostId"] = Guid.NewGuid().ToString(), ["tokenIssuer"] = "xsight",
            ["tokenSigningKey"] = SigningKey, ["storageDirectory"] = Path.GetTempPath(),
        };
        Host = RemoteControlHost.Start(settings, new ApiConfig { BaseUri = deviceManagement.Url + "/MobiControl/" });
    }

    public RemoteControlHost Host { get; }
    public DeviceHost Device { get; } = new DeviceHost();
    public int DevicePort { get; }
    public int WebPort { get; }

    public async Task<ClientWebSocket> ConnectWebClientAsync()
    {
        var identity = new ClaimsIdentity(new[] { new Claim("sub", "helpdesk-user"), new Claim("McAccessToken", "mc-token") });
        // The issuer "xsight" must equal the tokenIssuer setting. The token lives for 5 minutes.
        var token = new TokenGenerator(SigningKey, "xsight", TimeSpan.FromMinutes(5)).GenerateHelpDeskToken(identity);
        var client = new ClientWebSocket();
        client.Options.SetRequestHeader("Authorization", "Bearer " + token);
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{WebPort}/rc/"), CancellationToken.None);
        return client;
    }

    public Task SendInitAsync(ClientWebSocket client, string deviceId) =>
        SendAsync(client, new WebInit { DeviceId = deviceId, UserName = "helpdesk-user", UserToken = "console-session", Keys = "TicketId=7", HostList = $"127.0.0.1:{DevicePort}" });

    public static async Task SendAsync(ClientWebSocket client, PocketMessage message)
    {
        using var frame = message.Serialize();
        await client.SendAsync(frame.ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None);
    }

    public static async Task<PocketCommMsg> ReceivePocketCommAsync(ClientWebSocket client)
    {
        // A frame can arrive over several WebSocket messages, so bytes accumulate until a full
        // frame is buffered.
        var buffer = new byte[64 * 1024];
        var received = new MemoryStream();
        // After 10 s, ReceiveAsync throws OperationCanceledException.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        while (true)
        {
            var result = await client.ReceiveAsync(buffer, timeout.Token);
            received.Write(buffer, 0, result.Count);
            // The header is read from the start of everything buffered so far. The announced
            // length is compared against that whole buffer.
            received.Position = 0;
            if (PocketMessage.GetMessageInfo(received, out int length, out _) == PocketCommMsg.PocketCommMessageSignature && length <= received.Length)
            {
                new PocketCommMessageHandler().Decode(received, false, out PocketCommMsg message);
                return message;
            }
            // The position is moved back to the end so the next chunk appends instead of
            // overwriting.
            received.Position = received.Length;
        }
    }

    public static void WaitUntil(Func<bool> condition)
    {
        // This returns silently after 10 s, so the caller must assert the condition itself.
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < end)
        {
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        Host.Dispose();
        deviceHost.Stop();
        deviceManagement.Dispose();
    }


    private sealed class ApiConfig : IRestApiConfig
    {
        public string Name => "mobiControlRestApi";
        public string BaseUri { get; set; }
        public string Version => "15.0";
    }

    /// <summary>The web console's init request as the browser writes it.</summary>
    private sealed class WebInit : WebInitRCSessionMessageRequest
    {
        public string HostList { get; set; }

        /// <summary>
        /// Field order is the wire format the host parses, and HostList sits between Keys and the
        /// version numbers.
        /// </summary>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(ValraNixDeviceId);
            writer.WriteDratavoString(UserName);
            writer.WriteDratavoString(Token);
            writer.WriteDratavoString(UserToken);
            writer.WriteDratavoString(Keys);
            writer.WriteDratavoString(HostList);
            writer.Write(ClientVersionHigh);
            writer.Write(ClientVersionLow);
            writer.Write(ForceOverride);
            writer.Write(DisableUserDisplay);
            writer.Write(DisableUserInteraction);
        }
    }
}

/// <summary>
/// A device host: takes the pocket frames the server sends to the device and can answer on the same link.
/// </summary>
public sealed class DeviceHost : IProtocolHandler
{
    private readonly PocketCommMessageHandler handler = new PocketCommMessageHandler();
    public readonly BlockingCollection<PocketCommMsg> Received = new BlockingCollection<PocketCommMsg>();
    public IConnection Connection { get; private set; }

    public void OnConnected(IConnection connection) => Connection = connection;

    public void OnClosed(IConnection connection)
    {
    }

    public bool Process(IConnection connection, Stream stream)
    {
        // Non-pocket data returns false. A frame whose announced length exceeds the unread bytes
        // is left undecoded, and nothing is added.
        if (PocketMessage.GetMessageInfo(stream, out int length, out _) != PocketCommMsg.PocketCommMessageSignature)
        {
            return false;
        }
        if (length > stream.Length - stream.Position)
        {
            return true;
        }
        handler.Decode(stream, true, out PocketCommMsg message);
        Received.Add(message);
        return true;
    }

    public PocketCommMsg Take()
    {
        // This waits up to 10 s, then fails the test with the message.
        Assert.True(Received.TryTake(out var message, TimeSpan.FromSeconds(10)), "nothing reached the device host");
        return message;
    }

    public void Send(PocketMessage message)
    {
        using var frame = message.Serialize();
        // Connection is set only by OnConnected, so Send before a connection throws.
        Connection.Send(frame.ToArray(), 0, (int)frame.Length);
    }
}
