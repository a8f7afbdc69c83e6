using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class BatchingHelperTests
{
    [Fact]
    public async Task Keyed_paging_reads_every_row_once()
    {
        var rows = Enumerable.Range(1, 6000).ToList();
        var seen = new List<int>();

        // A source that pages from FromKey inclusive, as DevicesDatabaseService.FindActiveDevicesBatched does:
        // the lookahead row of one page is the first row of the next.
        await foreach (var batch in BatchingHelper.SliceBatchesAsync<int>(page =>
            Task.FromResult<IReadOnlyList<int>>(rows
                .Where(r => !page.IsFromKeyDefined || r >= page.FromKey)
                .Take(page.PageSize).ToList())))
        {
            seen.AddRange(batch);
        }

        Assert.Equal(rows, seen);
    }

    [Fact]
    public void A_short_last_batch_ends_the_slicing()
    {
        var batches = BatchingHelper.SliceBatches(Enumerable.Range(1, 5), 2).Select(b => b.Count).ToList();

        Assert.Equal(new[] { 2, 2, 1 }, batches);
    }
}
