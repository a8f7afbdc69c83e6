using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class TimeFrameAggregatorBaseTests
{
    /// <summary>
    /// Doubles every argument of a batch; the batch of the action "fail" throws.
    /// </summary>
    private sealed class Doubler() : TimeFrameAggregatorBase<string, int, int>(10)
    {
        protected override void Run(string action, IReadOnlyList<int> args, Func<int, int, Exception, bool> callback)
        {
            if (action == "fail")
            {
                throw new InvalidOperationException("batch failed");
            }

            foreach (var arg in args)
            {
                callback(arg, arg * 2, null);
            }
        }

        protected override bool KeyEquals((string, int) x, (string, int) y) => x.Item1 == y.Item1;
        protected override int KeyGetHashCode((string, int) obj) => obj.Item1.GetHashCode();
        protected override bool KeyArgEquals((string, int) x, (string, int) y) => x == y;
        protected override int KeyArgGetHashCode((string, int) obj) => obj.GetHashCode();
    }

    [Fact]
    public async Task A_failing_batch_fails_its_own_tasks_and_the_other_batches_still_run()
    {
        var aggregator = new Doubler();

        var failed = aggregator.Enqueue("fail", 1, CancellationToken.None);
        var doubled = aggregator.Enqueue("double", 2, CancellationToken.None);

        Assert.Equal(4, await doubled.WaitAsync(TimeSpan.FromSeconds(10)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => failed.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
