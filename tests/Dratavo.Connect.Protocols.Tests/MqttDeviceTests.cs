using System;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using MQTTnet;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The MQTT adapter between the transaction engine and devices on a mosquitto broker.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class MqttDeviceTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task DeviceActionIsPublishedAndTheDeviceAnswerBecomesTheResponseToTheServer()
    {
        using var broker = new Mosquitto();
        using var device = await ConnectDeviceAsync(broker.Port);
        // Continuations run off the MQTT client's receive handler, so a test awaiting them cannot
        // stall it.
        var presence = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var command = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        device.ApplicationMessageReceivedAsync += e =>
        {
            var payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
            (e.ApplicationMessage.Topic == "devices/led-1/cmd" ? command : presence).TrySetResult(payload);
            return Task.CompletedTask;
        };
        // Subscribed before the adapter starts, so the presence published on connect cannot be
        // missed.
        await device.SubscribeAsync("dratavo/presence");
        await device.SubscribeAsync("devices/led-1/cmd");

        int port = MqttAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        MqttAdapterHost.WriteSettings(certs, port);
        using var adapter = MqttAdapterHost.Start();
        await adapter.Await(transactionEngine.AdapterInfo, Wait);

        var boss = await adapter.Await(transactionEngine.Send(new InputNG("SyncManagementServersList") { TransactionId = 1, Resource = new JsonObject { ["ManagementServerBoss"] = $"127.0.0.1:{port}" } }), Wait);
        Assert.Equal("Success", boss.mid);
        // The broker registered for the definition; the adapter connects to it during
        // InitializeProtocol4.
        var server = new MqttSettings { ApiIpAddress = "127.0.0.1", Port = broker.Port };
        var initialized = await adapter.Await(transactionEngine.Send(new InputNG("InitializeProtocol4") { TransactionId = 2, ApiId = MqttDefinitions.ApiId, Resource = MqttDefinitions.InitializeResource(server) }), Wait);
        Assert.True(initialized.mid == "Success", initialized.inputNgJson);
        Assert.Equal("{\"online\":true}", await adapter.Await(presence.Task, Wait));

        // Not awaited yet: the response only arrives after the device below answers.
        var answer = transactionEngine.Send(new InputNG("SetLed") { TransactionId = 42, ApiId = MqttDefinitions.ApiId, DeviceId = "led-1" });
        Assert.Equal("{\"led\":\"on\",\"trid\":42}", await adapter.Await(command.Task, Wait));
        // kind "led" matches the message tag, trid 42 pairs it with transaction 42, and device
        // sets the response's did.
        await device.PublishStringAsync("devices/led-1/status", "{\"kind\":\"led\",\"device\":\"led-1\",\"trid\":42,\"led\":\"on\"}");

        var response = await adapter.Await(answer, Wait);
        Assert.Equal("LedResult", response.mid);
        Assert.Equal("led-1", response.did);
        // The Resource is the value read from $.led.
        Assert.Equal("on", JsonNode.Parse(response.inputNgJson)!["body"]!["Resource"]!.GetValue<string>());
    }

    private static async Task<IMqttClient> ConnectDeviceAsync(int port)
    {
        var client = new MqttClientFactory().CreateMqttClient();
        await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId("led-1").Build());
        return client;
    }

    public void Dispose() => MqttAdapterHost.DeleteSettings();
}
