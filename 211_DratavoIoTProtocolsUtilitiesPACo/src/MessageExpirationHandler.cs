using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Timers;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    /// <summary>
    /// Tracks per-transaction expiry deadlines, keyed by transaction id, and drops stale entries
    /// once a day so unanswered transactions cannot accumulate forever.
    /// </summary>
    public class MessageExpirationHandler
    {
        /// <summary>
        /// 86,400,000 ms = 24 hours between cleanup passes.
        /// </summary>
        private const double CleanUpIntervalMs = 86400000;

        /// <summary>
        /// 3,600,000 ms = 1 hour; entries are flushed only after being past expiry for at least
        /// this long.
        /// </summary>
        private const long ThresholdForCleanUpMs = 3600000;

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private ConcurrentDictionary<uint, MessageExpirationInfo> TransactionTimeoutInfo { get; } = new ConcurrentDictionary<uint, MessageExpirationInfo>();

        public MessageExpirationHandler()
        {
            // Every instance starts its own recurring timer, which is never stopped or disposed
            // here.
            Clean();
        }

        /// <summary>
        /// expirationTime is absolute Unix time in milliseconds, compared against
        /// DateTimeOffset.Now.ToUnixTimeMilliseconds().
        /// </summary>
        public void Add(uint id, long expirationTime, IConnectionInfo connection)
        {
            var messageExpirationInfo = new MessageExpirationInfo
            {
                Connection = connection,
                ExpirationTime = expirationTime
            };
            // Indexer assignment, so a repeated id replaces the earlier entry instead of throwing.
            TransactionTimeoutInfo[id] = messageExpirationInfo;
        }

        public bool DisposeInfoAndCheckIfExpired(uint id, out MessageExpirationInfo info)
        {
            // Removal happens whether or not the entry is expired, so a second call for the same
            // id finds nothing and reports not expired.
            TransactionTimeoutInfo.TryRemove(id, out var rInfo);
            info = rInfo;
            return IsExpired(info);
        }

        private static bool IsExpired(MessageExpirationInfo info)
        {
            if (info == null)
            {
                // An unknown or already removed id is reported as not expired.
                return false;
            }

            var nowInMilliSecs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Strictly less than: an entry whose deadline equals the current millisecond still
            // counts as live.
            return info.ExpirationTime < nowInMilliSecs;
        }

        /// <summary>
        /// This is a method to undo a caching mistake whereby if a TE is flooding the PA and the PA is unable to respond quick enough with messages. It ends up with massive ram usage because
        /// the TE wants a response quickly even though the response may be one of many in the PA's queue. To protect against this a cleanup routine is now introduced.
        /// </summary>
        private void Clean()
        {
            var timer = new Timer(CleanUpIntervalMs);
            timer.Elapsed += FlushTimeoutDictionary;
            timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread; enumerating a ConcurrentDictionary while removing from it
        /// is allowed and does not throw.
        /// </summary>
        private void FlushTimeoutDictionary(object source, ElapsedEventArgs e)
        {
            Log.Info("Flushing out old transactions");
            foreach (var item in TransactionTimeoutInfo)
            {
                var nowInMilliSecs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // Example: with now = 10,000,000 ms, an entry is kept if its expiration is above
                // 6,400,000, so only entries expired for over an hour are removed.
                if (item.Value.ExpirationTime > nowInMilliSecs - ThresholdForCleanUpMs)
                {
                    continue;
                }

                TransactionTimeoutInfo.TryRemove(item.Key, out var rInfo);
            }
        }
    }
}
