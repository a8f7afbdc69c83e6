/*
 * Checks the queue-dictionary AddOrUpdate extension: a missing key gets a queue holding the given
 * value, and a key whose queue already holds items gets the factory's result appended.
 */
using System.Collections.Concurrent;
using Dratavo.CloudLink.Broker.Utils;
using Xunit;

namespace Dratavo.CloudLink.Broker.Tests;

public sealed class ConcurrentDictionaryExtensionsTests
{
    [Fact]
    public void AValueForAKeyWhoseQueueHoldsItemsIsEnqueuedFromTheFactory()
    {
        var queues = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
        queues.AddOrUpdate("agent7", "first", _ => "unused");

        queues.AddOrUpdate("agent7", "second", key => key + " updated");

        Assert.Equal(["first", "agent7 updated"], queues["agent7"]);
    }
}
