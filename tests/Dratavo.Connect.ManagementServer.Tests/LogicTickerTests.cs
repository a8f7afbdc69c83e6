using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class LogicTickerTests
{
    /// <summary>
    /// A ticker stopped while a tick runs fires again once it is started again.
    /// </summary>
    [Fact]
    public async Task StartAfterStopDuringTickFiresAgain()
    {
        var ticker = new LogicTicker();
        // A period of a minute keeps any timed tick out of the test; only the starts cause ticks.
        ticker.SetDefaultTickPeriod(60_000);
        var ticks = 0;
        var secondTick = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var firstTickDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        ticker.OnTick += async () =>
        {
            if (Interlocked.Increment(ref ticks) == 1)
            {
                // Stop runs on another thread while this tick is still in progress.
                await Task.Run(ticker.Stop);
                // The delay lets the first tick return before the ticker is started again.
                _ = Task.Delay(200).ContinueWith(_ => firstTickDone.TrySetResult());
            }
            else
            {
                secondTick.TrySetResult();
            }

            return null;
        };

        ticker.Start(1);
        await firstTickDone.Task.WaitAsync(TimeSpan.FromSeconds(10));
        ticker.Start(1);

        // The timeout fails the test instead of letting it hang.
        await secondTick.Task.WaitAsync(TimeSpan.FromSeconds(10));
        ticker.Stop();
    }
}
