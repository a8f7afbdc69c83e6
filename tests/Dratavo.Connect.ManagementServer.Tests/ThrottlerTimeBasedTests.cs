using System.Reflection;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ThrottlerTimeBasedTests
{
    [Fact]
    public void DelayStaysInProgressWhenTheRetiredTimerCallbackRunsLate()
    {
        var resumed = 0;
        var throttler = new ThrottlerTimeBased(() => resumed++);

        throttler.StartDelay(60_000);
        // A new delay retires the first one, whose timer callback was already under way.
        throttler.StartDelay(60_000);

        // That callback (the first delay's generation, 1) now runs, as the timer would run it.
        typeof(ThrottlerTimeBased)
            .GetMethod("TimerTickHandler", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(throttler, [1L]);

        Assert.True(throttler.DelayInProgress);
        Assert.Equal(0, resumed);
        throttler.CancelActiveDelay();
    }
}
