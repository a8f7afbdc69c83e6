using System;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ActionResultCallbackTests
{
    /// <summary>
    /// A child whose ids the parent does not all hold is refused, and the parent still takes all
    /// its own results and reports completion.
    /// </summary>
    [Fact]
    public async Task RefusedChildLeavesParentUntouched()
    {
        var handled = 0;
        var completed = 0;
        var parent = ActionResultCallback.Subscribe(null, new[] { 1, 2 },
            (_, _) => { handled++; return Task.CompletedTask; },
            fullyProcessedHandler: () => completed++)!;

        Assert.ThrowsAny<Exception>(() => ActionResultCallback.Subscribe(parent, new[] { 1, 3 }, (_, _) => Task.CompletedTask));

        await parent.TriggerCallbackHandlersAsync(new ActionResultContext(true, true, 1, string.Empty));
        await parent.TriggerCallbackHandlersAsync(new ActionResultContext(true, true, 2, string.Empty));

        Assert.Equal(2, handled);
        Assert.Equal(1, completed);
    }
}
