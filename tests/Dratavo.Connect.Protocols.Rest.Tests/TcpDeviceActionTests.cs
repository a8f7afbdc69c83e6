/*
 * Uses a loopback TCP listener as the printer and registers a TCP API with one GetStatus
 * definition in the shared RestStateObject. It then routes a GetStatus request through
 * TcpMessageHandler over a real TcpConnection. The printer reads the request and writes back the
 * text Unauthorized. The Server stub keeps the result alert whose message id is StatusRead. The
 * test expects that alert to carry the definition's FailureId and the printer's text as its error
 * message.
 */
using System.Net;
using System.Net.Sockets;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest;
using Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// A device action on a printer reached over raw TCP (TcpMessageHandler): the request goes to the device, and its
/// reply comes back to the server as the operation's result alert.
/// </summary>
public class TcpDeviceActionTests
{
    [Fact]
    public async Task AValueReadThatThePrinterRefusesAsUnauthorizedIsReportedAsUnauthorized()
    {
        using var printer = new TcpListener(IPAddress.Loopback, 0);
        printer.Start();
        // Port 0 lets the system pick a free port. The address built here serves as both the
        // instance id in the request and the ApiIpAddress in the settings, so the handler can find
        // those settings from the request.
        var address = $"127.0.0.1:{((IPEndPoint)printer.LocalEndpoint).Port}";
        var answer = Task.Run(async () =>
        {
            using var client = await printer.AcceptTcpClientAsync();
            // Reads up to 64 bytes of the request before answering; what the request contains is
            // not checked.
            await client.GetStream().ReadAsync(new byte[64]);
            await client.GetStream().WriteAsync("Unauthorized"u8.ToArray());
        });

        const string apiId = "tcp-label-printer";
        var api = new RestAPI { Id = apiId, ConnectionType = ConnectionType.Tcp };
        api.AddMessageDefinition("GetStatus", new ReqRespDefinition
        {
            Name = "GetStatus",
            RequestProcessing = RequestProcessingFlag.GetValueDirectConnection,
            PayloadTemplate = "~HS",
            Response = new RestResponse { LongRunningResponse = new CustomLongRunningResponse { AlertResultMessageId = "StatusRead", SuccessId = "Done", FailureId = "Failed" } }
        });
        // RestStateObject.Instance is shared across the test process, so these API and settings
        // entries remain after this test ends.
        RestStateObject.Instance.AddOrUpdateApiDefinitions(apiId, api);
        RestStateObject.Instance.AddOrUpdateSettings(apiId, address, new RestSettings { ApiIpAddress = address });

        var tcp = new Stacks.Rest.TcpConnection.TcpConnection();
        tcp.Init();
        var server = new Server();
        var handler = new TcpMessageHandler();
        // Both connections are registered with the handler, and the result alert is expected to
        // reach the Server stub through its Send.
        handler.AddConnection(tcp, ConnectionType.Tcp);
        handler.AddConnection(server, ConnectionType.TransactionEngine);

        await handler.HandleMessageAsync(new InputNG("GetStatus") { ApiId = apiId, ApiInstanceId = address, OperationId = "op-1" }, server);

        var result = await server.Result.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await answer;
        Assert.Equal("Failed", result.OperationResult);
        Assert.Equal("Unauthorized", result.ErrorMessage);
    }

    /// <summary>
    /// The transaction-engine end: keeps the operation's result alert.
    /// </summary>
    private sealed class Server : IConnection<InputNG>
    {
        public TaskCompletionSource<InputNG> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Send(InputNG data, IMessageHandler sender)
        {
            // Messages with other ids are ignored; only the alert named by AlertResultMessageId
            // completes the result.
            if (data.MessageId == "StatusRead")
            {
                Result.TrySetResult(data);
            }
        }

        public void Init() { }
        public void Start() { }
        public void Close() { }
        public void AddListener(IMessageHandler listener, string? eventName = null, Func<IListenerManager, EventArgs, Task>? callback = null, int listenerPriorityForEvent = 0) { }
        public void RemoveListener(IMessageHandler listener, string? eventName = null) { }
    }
}
