using Xunit;

namespace Dratavo.HelpDesk.Framework.Tests
{
    /// <summary>
    /// The cache providers load their items from a data source under a lock.
    /// </summary>
    public class CachingTests
    {
        /// <summary>
        /// A first load that fails releases the cache's lock, so another thread loads the items later.
        /// </summary>
        [Fact]
        public void AFailedLoadLeavesTheCacheReadableFromAnotherThread()
        {
            Assert.Equal("loaded 1", Recipient.RunDriver("cachelock"));
        }
    }
}
