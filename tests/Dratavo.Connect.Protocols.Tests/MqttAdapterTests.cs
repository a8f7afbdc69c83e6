using System;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// Shares the machine-wide adapter folder, so tests in this collection never run at the same time.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class MqttAdapterTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task AdapterStartsAndIntroducesItselfToTheTransactionEngine()
    {
        int port = MqttAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        MqttAdapterHost.WriteSettings(certs, port);

        using var adapter = MqttAdapterHost.Start();
        var info = await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // The adapter's output becomes the failure message.
        Assert.True(info.Cid == MqttAdapterHost.ComponentId, adapter.Output);
        Assert.Equal("MQTT", info.PaType);
        Assert.False(adapter.HasExited);
    }

    /// <summary>
    /// xUnit disposes after every test, so each test starts without settings.
    /// </summary>
    public void Dispose() => MqttAdapterHost.DeleteSettings();
}
