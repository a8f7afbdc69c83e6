using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.MqttRpc;
using Dratavo.Connect.Protocols.Tests;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.MqttRpc.Zebra;
using MQTTnet.Protocol;
using Xunit;

namespace Dratavo.Connect.Protocols.MqttRpc.Tests;

/// <summary>
/// The MQTT-RPC adapter between the transaction engine and a simulated Zebra printer (part 102) on mosquitto.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class ZebraPrinterTests : IDisposable
{
    /// <summary>
    /// One timeout is shared by every step that waits on the adapter.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task CommandsReachThePrinterAndItsJsonRpcRepliesBecomeResponsesToTheServer()
    {
        using var broker = new Mosquitto();
        var printer = await StartPrinterAsync(broker.Port);

        int port = MqttAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        // The settings point the adapter at the stub's port and must be written before the adapter
        // starts.
        MqttAdapterHost.WriteSettings(certs, port);
        using var adapter = MqttAdapterHost.Start();
        // Nothing is sent until the adapter has introduced itself to the stub.
        await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // The steps run in order: server list, protocol initialization on the broker, then device
        // commands. Each step waits for its reply.
        var boss = await adapter.Await(transactionEngine.Send(new InputNG("SyncManagementServersList") { TransactionId = 1, Resource = new JsonObject { ["ManagementServerBoss"] = $"127.0.0.1:{port}" } }), Wait);
        Assert.Equal("Success", boss.mid);
        var server = new MqttRpcSettings { ApiIpAddress = "127.0.0.1", Port = broker.Port };
        var initialized = await adapter.Await(transactionEngine.Send(new InputNG("InitializeProtocol4") { TransactionId = 2, ApiId = ZebraDefinitions.ApiId, Resource = ZebraDefinitions.InitializeResource(server) }), Wait);
        Assert.True(initialized.mid == "Success", initialized.inputNgJson);

        // The location makes a round trip: the reply must carry it, and the simulated printer's
        // state must hold it.
        var set = await adapter.Await(transactionEngine.Send(new InputNG("SetLocation") { TransactionId = 42, ApiId = ZebraDefinitions.ApiId, DeviceId = printer.DeviceId, Resource = "Lab 7" }), Wait);
        Assert.True(set.mid == "LocationSet", set.inputNgJson);
        Assert.Equal(printer.DeviceId, set.did);
        Assert.Equal("Lab 7", JsonNode.Parse(set.inputNgJson)!["body"]!["Resource"]!["device-location"]!.GetValue<string>());
        Assert.Equal("Lab 7", printer.State.device_location);

        // The printer answers an unknown method with a JSON-RPC error, which becomes an error response.
        var unknown = await adapter.Await(transactionEngine.Send(new InputNG("Frobnicate") { TransactionId = 43, ApiId = ZebraDefinitions.ApiId, DeviceId = printer.DeviceId }), Wait);
        Assert.True(unknown.inputNgJson.Contains("Action Frobnicate failed: Invalid Request"), unknown.inputNgJson);
    }

    /// <summary>
    /// One ZD printer of the simulator, connected to the broker as the simulator host (181) connects it.
    /// </summary>
    private static async Task<MqttRpcZD> StartPrinterAsync(int brokerPort)
    {
        // ??= keeps any network manager already set on the shared simulator settings instance.
        SimulatorSettingsHelper.GetInstance().NetworkManager ??= new NetworkManager("10.30.0.1", "printer", "local", 1, 100);
        var printer = new MqttRpcZD();
        var config = new MQTTConfiguration { Address = "127.0.0.1", Port = brokerPort, KeepAlive = TimeSpan.FromSeconds(30), Qos = MqttQualityOfServiceLevel.AtLeastOnce };
        var handler = new MQTTHandler(printer, config, printer.GetTopic(TopicEnum.Connected), printer.GetTopic(TopicEnum.Connected), printer.GetTopic(TopicEnum.Request), new SemaphoreSlim(0), false);
        printer.Initialize(config, handler);
        // The printer connects first, then its MQTT handler, and both must report success.
        Assert.True(await printer.Connect());
        Assert.True(await handler.ConnectAsync());
        return printer;
    }

    public void Dispose() => MqttAdapterHost.DeleteSettings();
}
