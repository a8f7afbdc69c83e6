using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The ONVIF adapter between the transaction engine (a stub server on 127.0.0.1) and a camera stand-in on 127.0.0.1.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class OnvifAdapterTests : IDisposable
{
    /// <summary>
    /// Limit for every exchange awaited from the adapter process in this class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task AdapterStartsAndIntroducesItselfToTheTransactionEngine()
    {
        // The stub must listen on this port before the adapter starts, because the adapter
        // introduces itself to it at startup through the settings written next.
        int port = OnvifAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        OnvifAdapterHost.WriteSettings(certs, port);

        using var adapter = OnvifAdapterHost.Start();
        var info = await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // The adapter's output is the failure message, so a wrong component id shows what the
        // process printed.
        Assert.True(info.Cid == OnvifAdapterHost.ComponentId, adapter.Output);
        Assert.Equal("ONVIF", info.PaType);
        // The adapter must still be running after it has introduced itself.
        Assert.False(adapter.HasExited);
    }

    /// <summary>
    /// A device action reads the camera clock, signs GetDeviceInformation with a digest dated on that clock and
    /// answers with the camera's reply; a wrong password is refused by the camera and answered with an error.
    /// </summary>
    [Theory]
    [InlineData(CameraStandIn.Password, "DeviceInformation")]
    [InlineData("wrong-password", "Error")]
    public async Task DeviceActionIsASignedSoapCallToTheCamera(string password, string expectedAnswer)
    {
        using var camera = new CameraStandIn();
        var (transactionEngine, adapter) = await StartInitializedAsync(OnvifDefinitions.Camera(camera, password));
        // A deconstructed tuple cannot be declared with using, so each part gets its own using;
        // they dispose in reverse, the adapter before the stub.
        using var _ = transactionEngine;
        using var __ = adapter;

        // ApiInstanceId is the camera address, the same value registered as ApiIpAddress in
        // Camera(), which is how the request finds the camera's settings.
        var response = await adapter.Await(transactionEngine.Send(new InputNG("GetDeviceInformation") { TransactionId = 7, ApiId = OnvifDefinitions.ApiId, ApiInstanceId = camera.Address }), Wait);

        Assert.True(response.mid == expectedAnswer, response.inputNgJson);
        if (expectedAnswer == "DeviceInformation")
        {
            var resource = JsonNode.Parse(response.inputNgJson)!["body"]!["Resource"]!;
            Assert.Equal("Dratavo Optics", resource["DeviceInformation"]!["Manufacturer"]!.GetValue<string>());
            Assert.Equal("5.4.1", resource["DeviceInformation"]!["FirmwareVersion"]!.GetValue<string>());
        }
    }

    [Fact]
    public async Task DiscoverDevicesProbesTheCameraAndReportsItAsANewDevice()
    {
        using var camera = new CameraStandIn();
        var (transactionEngine, adapter) = await StartInitializedAsync(OnvifDefinitions.Camera(camera));
        using var _ = transactionEngine;
        using var __ = adapter;
        // Taken before DiscoverDevices is sent, so a NewDevices message that arrives before the
        // Success answer still completes it.
        var newDevices = transactionEngine.Received("NewDevices").Task;

        var answer = await adapter.Await(transactionEngine.Send(new InputNG("DiscoverDevices") { TransactionId = 8, ApiId = OnvifDefinitions.ApiId, ApiInstanceId = camera.Address }), Wait);
        Assert.True(answer.mid == "Success", answer.inputNgJson);

        var device = JsonNode.Parse((await adapter.Await(newDevices, Wait)).inputNgJson)!["body"]!["Devices"]![0]!;
        Assert.Equal("SN-0042", device["id"]!.GetValue<string>());
        Assert.Equal("Dratavo Optics@@DomeCam 2@@1", device["type"]!.GetValue<string>());
    }

    private async Task<(TransactionEngineStub, OnvifAdapterHost)> StartInitializedAsync(Stacks.Onvif.OnvifSettings camera)
    {
        int port = OnvifAdapterHost.FreePort();
        var transactionEngine = new TransactionEngineStub(certs, port);
        OnvifAdapterHost.WriteSettings(certs, port);
        var adapter = OnvifAdapterHost.Start();
        await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // The server names itself the boss first; InitializeProtocol4 comes second and every later
        // action needs both.
        var boss = await adapter.Await(transactionEngine.Send(new InputNG("SyncManagementServersList") { TransactionId = 1, Resource = new JsonObject { ["ManagementServerBoss"] = $"127.0.0.1:{port}" } }), Wait);
        Assert.Equal("Success", boss.mid);
        var initialized = await adapter.Await(transactionEngine.Send(new InputNG("InitializeProtocol4") { TransactionId = 2, ApiId = OnvifDefinitions.ApiId, Resource = OnvifDefinitions.InitializeResource(camera) }), Wait);
        Assert.True(initialized.mid == "Success", initialized.inputNgJson);
        return (transactionEngine, adapter);
    }

    /// <summary>
    /// Removes the settings file written by WriteSettings so the next test writes its own port.
    /// </summary>
    public void Dispose() => OnvifAdapterHost.DeleteSettings();
}
