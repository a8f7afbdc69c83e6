namespace Dratavo.IoT.TransactionEngine.Transactions
{
    using Serilog;
    using Dratavo.IoT.Common.Logging;
    using System.Reflection;

    /// <summary>
    ///  Provide the ability to specify transaction related settings.
    /// </summary>
    public static class TransactionSettings
    {
        private static readonly ILogger Log
            = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  Gets or sets the maximum allowed transaction timeout in milliseconds.
        /// </summary>
        public static int MaxTimeoutInMs { get; set; } = 300000;

        /// <summary>
        ///  The minimum allowed transaction timeout in milliseconds.
        /// </summary>
        public const int MinTimeoutInMs = 60000;

        /// <summary>
        ///  Gets or sets the maximum allowed metatransaction timeout in milliseconds.
        /// </summary>
        public static int MaxMetatransactionTimeoutInMs { get; set; } = 3600000;

        /// <summary>
        ///  The minimum allowed metatransaction timeout in milliseconds.
        /// </summary>
        public const int MinMetaTimeoutInMs = 60000;

        /// <summary>
        /// Begins at the minimum allowed, 60000 ms (one minute), until a setter succeeds.
        /// </summary>
        private static int transactionTimeoutInMs = MinTimeoutInMs;
        /// <summary>
        /// Default 600000 ms (ten minutes), within the metatransaction range of 60000 to 3600000.
        /// </summary>
        private static int MetatransactionTimeoutInMs = 600000;

        /// <summary>
        /// Update transaction timeout value.
        /// </summary>
        /// <param name="transactionTimeout">The transaction timeout in milliseconds. The value should be higher than(>) or equal to(=) 'MinTimeoutInMs'. 
        /// Also, its value should be lower than(<) or equal to(=) 'MaxTimeoutInMs'.</param>
        /// <returns>Returns true, if the operation is successful. Otherwise, returns false.</returns>
        public static bool SetTransactionTimeout(int? transactionTimeout)
        {
            if (transactionTimeout is null)
            {
                Log.Error("Failed to update transaction timeout value. The input value is null.");
                return false;
            }

            // Both bounds are inclusive. With the defaults, 60000 and 300000 are accepted, while
            // 59999 and 300001 are rejected and the value is left unchanged.
            if (transactionTimeout < MinTimeoutInMs || transactionTimeout > MaxTimeoutInMs)
            {
                Log.Error(
                          "Failed to update transaction timeout value. The input value {TransactionTimeout} does not lie between the allowed range of {I} to {MaxTimeoutInMs1} ms",
                          transactionTimeout, MinTimeoutInMs, MaxTimeoutInMs);

                return false;
            }

            transactionTimeoutInMs = transactionTimeout.Value;

            Log.Information(
                            "Updated transaction timeout value to {TransactionTimeoutInMs}", transactionTimeoutInMs);

            return true;
        }

        /// <summary>
        /// Update metatransaction timeout value.
        /// </summary>
        /// <param name="metatransactionTimeout">The metatransaction timeout in milliseconds. The value should be higher than(>) or equal to(=) 'MinTimeoutInMs'. 
        /// Also, its value should be lower than(<) or equal to(=) 'MaxMetatransactionTimeoutInMs'.</param>
        /// <returns>Returns true, if the operation is successful. Otherwise, returns false.</returns>
        public static bool SetMetatransactionTimeout(int? metatransactionTimeout)
        {
            if (metatransactionTimeout is null)
            {
                Log.Error("Failed to update metatransaction timeout value. The input value is null.");
                return false;
            }

            // The lower bound used here is MinTimeoutInMs, not MinMetaTimeoutInMs; both are
            // currently 60000. Raising MaxMetatransactionTimeoutInMs widens the upper bound for
            // later calls only.
            if (metatransactionTimeout < MinTimeoutInMs || metatransactionTimeout > MaxMetatransactionTimeoutInMs)
            {
                Log.Error(
                    "Failed to update metatransaction timeout value. The input value {MetatransactionTimeout} does not lie between the allowed range of {I} to {MaxTimeoutInMs1} ms",
                    metatransactionTimeout, MinTimeoutInMs, MaxMetatransactionTimeoutInMs);

                return false;
            }

            MetatransactionTimeoutInMs = metatransactionTimeout.Value;

            Log.Information(
                "Updated metatransaction timeout value to {I}", MetatransactionTimeoutInMs);

            return true;
        }

        /// <summary>
        /// Retreive the Transaction Timeout value.
        /// </summary>
        /// <returns>Returns the configured Transaction Timeout Value.</returns>
        public static int GetTransactionTimeout()
        {
            return transactionTimeoutInMs;
        }

        /// <summary>
        /// Retreive the Metatransaction Timeout value.
        /// </summary>
        /// <returns>Returns the configured Metatransaction Timeout Value.</returns>
        public static int GetMetatransactionTimeoutMs()
        {
            return MetatransactionTimeoutInMs;
        }
    }
}
