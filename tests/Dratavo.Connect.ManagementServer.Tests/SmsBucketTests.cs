/*
 * Checks that splitting an SMS bucket moves recipients into a slice and leaves the bucket's size
 * counting only what remains, including when nothing is left to take.
 */
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class SmsBucketTests
{
    [Fact]
    public void SizeCountsOnlyTheRecipientsLeftAfterSplit()
    {
        // Five recipients in one request.
        var request = SmsSendActionRequest.BuildCommonActionRequest(
            null, ["+1001", "+1002", "+1003", "+1004", "+1005"], "Toner low", "Alert", null!);
        var bucket = new SmsBucket(request);

        // Taking 2 of 5 leaves 3 in the bucket.
        var slice = bucket.Split(2, out var sliceSize);

        Assert.Equal(2, sliceSize);
        Assert.Equal(2, slice.Size);
        Assert.Equal(3, bucket.Size);
    }

    [Fact]
    public void SplitAfterAllRecipientsWereTakenGivesAnEmptySlice()
    {
        var request = SmsSendActionRequest.BuildCommonActionRequest(
            null, ["+1001", "+1002"], "Toner low", "Alert", null!);
        var bucket = new SmsBucket(request);
        // The first split takes both recipients, leaving the bucket empty.
        bucket.Split(2, out _);

        // Asking an empty bucket for 1 gives an empty slice with size 0 rather than an error.
        var slice = bucket.Split(1, out var sliceSize);

        Assert.Equal(0, sliceSize);
        Assert.Equal(0, slice.Size);
        Assert.Equal(0, bucket.Size);
    }
}
