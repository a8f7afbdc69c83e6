using System;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Tests;
using Xunit;

namespace Dratavo.Connect.Protocols.MqttRpc.Tests;

/// <summary>
/// The adapter tests share one collection so xUnit runs them one at a time; they share the
/// adapter's static settings, which Dispose deletes.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class MqttRpcAdapterTests : IDisposable
{
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task AdapterStartsAndIntroducesItselfToTheTransactionEngine()
    {
        int port = MqttAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        // The settings point the adapter at this port, so they are written before it starts.
        MqttAdapterHost.WriteSettings(certs, port);

        using var adapter = MqttAdapterHost.Start();
        var info = await adapter.Await(transactionEngine.AdapterInfo, TimeSpan.FromSeconds(30));

        // The adapter output is the failure message, so a mismatch shows what the adapter logged.
        Assert.True(info.Cid == MqttAdapterHost.ComponentId, adapter.Output);
        Assert.Equal("MRPC", info.PaType);
        Assert.False(adapter.HasExited);
    }

    public void Dispose() => MqttAdapterHost.DeleteSettings();
}
