namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    /// <summary>
    /// This is used to get the Transaction Id for comm
    /// </summary>
    public static class TransactionHelper
    {
        private static readonly object LockingObject = new object();

        private static uint transactionBase = 1;

        /// <summary>
        /// This method is used to get the Transaction Id for comm
        /// </summary>
        /// <returns></returns>
        public static uint GetTransactionId()
        {
            lock (LockingObject)
            {
                // Wraps to 1 after 0x00ffffff, so the counter never reaches 0.
                if (transactionBase > 0x00ffffff)
                {
                    transactionBase = 1;
                }

                // The OR sets bit 31 of the uint result. For example, base 1 gives 0x80000001, and
                // the largest id is 0x80FFFFFF.
                return (uint)(transactionBase++ | 0xffffffff80000000);
            }
        }
    }
}
