using Serilog;
using Dratavo.Connect.Common.Logging;
using System.Reflection;

namespace Dratavo.Connect.TransactionEngine.Transactions
{
    /// <summary>
    /// Stores transaction timeout settings
    /// </summary>
    public static class TransactionSettings
    {
        private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The lower bound applies to both setters. The metatransaction setter checks against
        /// MinTimeoutInMs, not MinMetaTimeoutInMs, although both are currently 60000.
        /// </summary>
        public const int MinTimeoutInMs = 60000;
        public const int MinMetaTimeoutInMs = 60000;

        /// <summary>
        /// Max action timeout
        /// </summary>
        public static int MaxTimeoutInMs { get; set; } = 300000;

        /// <summary>
        /// Max metaaction timeout
        /// </summary>
        public static int MaxMetatransactionTimeoutInMs { get; set; } = 3600000;

        /// <summary>
        /// The default transaction timeout equals the minimum, 60000 ms or 1 minute. The
        /// metatransaction default is 600000 ms, or 10 minutes.
        /// </summary>
        private static int transactionTimeoutInMs = MinTimeoutInMs;
        private static int MetatransactionTimeoutInMs = 600000;

        /// <summary>
        /// Sets the transaction timeout if it lies within the allowed range
        /// </summary>
        /// <param name="transactionTimeout"></param>
        /// <returns></returns>
        public static bool SetTransactionTimeout(int? transactionTimeout)
        {
            if (!transactionTimeout.HasValue)
            {
                Log.Error("Failed to update transaction timeout value. The input value is null.");
                return false;
            }

            // Both bounds are inclusive. For example, with the defaults 60000 and 300000 are
            // accepted, while 59999 and 300001 are rejected and the old value is kept.
            if (transactionTimeout < MinTimeoutInMs || transactionTimeout > MaxTimeoutInMs)
            {
                Log.Error("Failed to update transaction timeout value. The input value {TransactionTimeout} does not lie between the allowed range of {I} to {MaxTimeoutInMs1} ms", transactionTimeout, MinTimeoutInMs, MaxTimeoutInMs);
                return false;
            }
            transactionTimeoutInMs = transactionTimeout.Value;
            Log.Information("Updated transaction timeout value to {TransactionTimeoutInMs}", transactionTimeoutInMs);
            return true;
        }

        /// <summary>
        /// Sets the metatransaction timeout if it lies within the allowed range
        /// </summary>
        /// <param name="metatransactionTimeout"></param>
        /// <returns></returns>
        public static bool SetMetatransactionTimeout(int? metatransactionTimeout)
        {
            if (!metatransactionTimeout.HasValue)
            {
                Log.Error("Failed to update metatransaction timeout value. The input value is null.");
                return false;
            }

            // Accepts values from 60000 to MaxMetatransactionTimeoutInMs inclusive, which is
            // 3600000 ms (1 hour) by default.
            if (metatransactionTimeout < MinTimeoutInMs || metatransactionTimeout > MaxMetatransactionTimeoutInMs)
            {
                Log.Error("Failed to update transaction timeout value. The input value {MetatransactionTimeout} does not lie between the allowed range of {I} to {MaxTimeoutInMs1} ms", metatransactionTimeout, MinTimeoutInMs, MaxMetatransactionTimeoutInMs);
                return false;
            }
            MetatransactionTimeoutInMs = metatransactionTimeout.Value;
            Log.Information("Updated metatransaction timeout value to {I}", MetatransactionTimeoutInMs);
            return true;
        }

        /// <summary>
        /// Returns the current setting of the transaction timeout 
        /// </summary>
        /// <returns></returns>
        public static int GetTransactionTimeout()
        {
            return transactionTimeoutInMs;
        }

        /// <summary>
        /// Returns the current setting of the metatransaction timeout 
        /// </summary>
        /// <returns></returns>
        public static int GetMetatransactionTimeoutMs()
        {
            return MetatransactionTimeoutInMs;
        }
    }
}
