using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    /// <summary>
    /// Utility to support generating a sequence of unique ids
    /// </summary>
    public static class RequestIdHelper
    {
        private static readonly object ThreadLock = new object();
        private static uint requestId;

        /// <summary>
        /// Gets next unique request Id
        /// </summary>
        /// <returns>next id</returns>
        public static uint GetNextRequestId()
        {
            lock (ThreadLock)
            {
                // Ids stay within the positive int range so the int cast in
                // GetNextMultipleRequestIds cannot overflow; after wrap the next id is 1.
                if (requestId >= int.MaxValue)
                {
                    requestId = 0;
                }

                // Never returns 0.
                return ++requestId;
            }
        }

        /// <summary>
        /// Gets next 'x' number of unique request Id's 
        /// </summary>
        /// <returns>next 'x' ids</returns>
        public static IEnumerable<uint> GetNextMultipleRequestIds(int count)
        {
            lock (ThreadLock)
            {
                if (requestId > int.MaxValue - count)
                {
                    requestId = 0;
                }

                // Example: at 10 with count 3 gives 11, 12, 13 and leaves the counter at 13. A
                // negative count throws in Enumerable.Range.
                var ids = Enumerable.Range((int)requestId + 1, count).Select(x => (uint)x).ToList();
                requestId += (uint)count;
                return ids;
            }
        }
    }
}
