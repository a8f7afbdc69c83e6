using Dratavo.Connect.Protocols.Stacks.Rest;
using Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// Custom certificate deployment to a device (CustomCertificateDeployOrchestrator): a deployment the device never
/// answers ends as a timeout once its time to live has passed.
/// </summary>
public class CertificateDeployTests
{
    [Fact]
    public async Task ADeploymentWithoutDeviceAnswerTimesOut()
    {
        var orchestrator = new CustomCertificateDeployOrchestrator(new CustomCertificateDeployActions());
        var completed = new TaskCompletionSource<(bool Success, string Message)>();
        orchestrator.OnCompleted += (_, success, message, _) => completed.TrySetResult((success, message));

        Assert.True(orchestrator.TryAddById("printer-1", "EpsonPrinter", "op-1", "api-1", new RestSettings(), TimeSpan.FromMilliseconds(300)));

        var (success, message) = await completed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(success);
        Assert.Equal("Timed out waiting for device response.", message);
    }
}
