using System;
using System.Collections.Generic;
using System.Threading;
using Dratavo.Connect.Common.Timers;
using Xunit;

namespace Dratavo.Connect.TransactionEngine.Tests;

/// <summary>
/// The timeouts of the meta transactions, ticked by hand on a set clock.
/// </summary>
public class TimeoutTimersCollectionTests
{
    private sealed class ManualClock : ITimeTimerFactory
    {
        public TimerCallback Tick;
        public DateTime DateTimeUtc { get; set; } = new DateTime(2026, 1, 1, 12, 0, 5, DateTimeKind.Utc);
        public DateTimeOffset DateTimeOffsetUtc => DateTimeUtc;

        public ITimer BuildTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            Tick = callback;
            return new Timer(_ => { }, null, Timeout.Infinite, Timeout.Infinite);
        }
    }

    [Fact]
    public void ExtendedTimeoutFiresNotAtTheFirstExpiryAndCanStillBeRemoved()
    {
        var clock = new ManualClock();
        var expired = new List<string>();
        using var timers = new TimeoutTimersCollection<string>("test", clock, expired.Add);
        timers.Init();

        timers.AddItem("request 1", 10_000);
        clock.Tick(null);
        // The same item again, before its first period is over: its timeout is extended.
        timers.AddItem("request 1", 120_000);
        clock.DateTimeUtc = clock.DateTimeUtc.AddSeconds(30);
        clock.Tick(null);
        Assert.Empty(expired);

        timers.RemoveItem("request 1");
        clock.DateTimeUtc = clock.DateTimeUtc.AddMinutes(5);
        clock.Tick(null);
        Assert.Empty(expired);
    }
}
