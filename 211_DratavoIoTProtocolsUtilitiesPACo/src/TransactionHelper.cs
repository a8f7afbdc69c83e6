/*
 * Hands out transaction ids from one counter shared by all threads and guarded by a lock.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public static class TransactionHelper
    {
        private static readonly object LockingObject = new object();
        private static uint transactionBase = 0;
        public static uint GetTransactionId()
        {
            lock (LockingObject)
            {
                // Once the counter passes 0xFFFFFF it restarts at zero, so ids cycle from
                // 0x80000000 to 0x80FFFFFF.
                if (transactionBase > 0xFFFFFF)
                {
                    transactionBase = 0;
                }

                // The cast keeps the low 32 bits, so every id has its top bit set, e.g. counter 5
                // gives 0x80000005.
                return (uint) ((transactionBase++) | 0xFFFFFFFF80000000);
            }
        }
    }
}
