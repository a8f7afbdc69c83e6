using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol.RemoteControl;
using Xunit;

namespace Dratavo.Comm.Tests;

public class PocketCommControllerTests
{
    /// <summary>
    /// A wait given up by its caller leaves no waiter behind: the next message is kept for the
    /// next wait.
    /// </summary>
    [Fact]
    public async Task MessageAfterACancelledWaitGoesToTheNextWait()
    {
        using var controller = new PocketCommController(null);
        using (var cancel = new CancellationTokenSource())
        {
            var abandoned = controller.WaitAsync(cancel.Token);
            cancel.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => abandoned);
        }

        var message = new PocketCommMsg(MessageType.PC_PING);
        controller.Process(message);

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        Assert.Same(message, await controller.WaitAsync(timeout.Token));
    }
}
