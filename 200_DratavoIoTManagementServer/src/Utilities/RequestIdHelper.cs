using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    /// <summary>
    /// Hands out request ids shared across the whole process, from 1 to int.MaxValue, kept under a
    /// single lock.
    /// </summary>
    public static class RequestIdHelper
    {
        private static readonly object ThreadLock = new object();

        private static uint requestId = 0;

        public static uint GetNextRequestId()
        {
            lock (ThreadLock)
            {
                // The counter stays within the signed range, so the ids also fit an int. When the
                // limit is reached, counting starts again at 1.
                if (requestId >= int.MaxValue) // signed int max value
                {
                    requestId = 0;
                }

                return ++requestId;
            }
        }

        public static IEnumerable<uint> GetNextMultipleRequestIds(int count)
        {
            lock (ThreadLock)
            {
                if (requestId > int.MaxValue - count) // signed int max value
                {
                    requestId = 0;
                }

                // The list is materialised inside the lock so that concurrent callers never get
                // overlapping ids. A count that would pass int.MaxValue resets the counter first,
                // so the block starts again at 1.
                IEnumerable<uint> range = Enumerable.Range((int)requestId + 1, count)
                    .Select(x => (uint)x)
                    .ToList();

                requestId += (uint)count;

                return range;
            }
        }
    }
}
