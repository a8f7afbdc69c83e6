/*
 * Tracks pending transactions by id with an expiration time in Unix milliseconds, and sweeps
 * expired ones on a timer that the constructor starts. Callers Add an entry and later call
 * DisposeInfoAndCheckIfExpired, which removes the entry, disposes it and reports whether it had
 * already expired. The sweep removes and disposes expired entries that nobody claimed.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Timers;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class MessageExpirationHandler
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The timer callback runs on a thread pool thread while callers add and remove entries, so
        /// the dictionary has to be concurrent.
        /// </summary>
        private ConcurrentDictionary<uint, MessageExpirationInfo> TransactionTimeoutInfo = new ConcurrentDictionary<uint, MessageExpirationInfo>();

        public MessageExpirationHandler(int messageExpirationCleanupIntervalSeconds)
        {
            Clean(messageExpirationCleanupIntervalSeconds);
        }

        //Keep track of all the Transaction i.e APIMessageId/ResultOutputId & the Expiry data etc
        public void Add(uint id, MessageExpirationInfo info)
        {
            // Adding an id that is already present replaces its entry without disposing the old
            // one.
            TransactionTimeoutInfo[id] = info;
        }

        public bool DisposeInfoAndCheckIfExpired(uint id, out MessageExpirationInfo info)
        {
            TransactionTimeoutInfo.TryRemove(id, out info);
            info?.Dispose();

            // An unknown or already swept id yields null, and null counts as not expired.
            return IsExpired(info);
        }

        private static bool IsExpired(MessageExpirationInfo info)
        {
            if (info == null)
            {
                return false;
            }

            var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            return info.ExpirationTime < now;
        }

        private void Clean(int messageExpirationCleanupIntervalSeconds)
        {
            // The interval is in milliseconds, so 30 seconds becomes 30000. AutoReset defaults to
            // true, so the timer keeps repeating.
            var timer = new System.Timers.Timer(messageExpirationCleanupIntervalSeconds * 1000);
            timer.Elapsed += FlushTimeoutDictionary;
            timer.Start();
        }

        private void FlushTimeoutDictionary(object source, ElapsedEventArgs e)
        {
            Log.Debug("Flushing out old transactions...");
            foreach (var entry in TransactionTimeoutInfo)
            {
                // ConcurrentDictionary allows removal during enumeration, and the loop does not
                // see a fixed copy.
                if (IsExpired(entry.Value))
                {
                    TransactionTimeoutInfo.TryRemove(entry.Key, out var info);
                    info?.Dispose();
                }
            }
        }
    }
}
