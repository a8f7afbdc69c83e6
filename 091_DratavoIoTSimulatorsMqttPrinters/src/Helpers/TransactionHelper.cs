/*
 * Issues transaction ids as decimal strings from one static counter, with a lock so concurrent
 * callers never read and increment it at the same time.
 */
namespace Dratavo.IoT.Simulators.Mqtt.Printers.Helpers
{
    public static class TransactionHelper
    {
        private static readonly object LockingObject = new object();
        private static uint transactionBase;

        public static string GetTransactionId()
        {
            lock (LockingObject)
            {
                if (transactionBase > 0x00FFFFFF)
                {
                    //Should never happen: 16million keep alive mesages...
                    transactionBase = 0;
                }

                // The top bit maps the counter into 0x80000000..0x80FFFFFF, so the first id is
                // "2147483648"; after 0x80FFFFFF is issued, the next call resets the counter to
                // zero.
                return (0x80000000 | transactionBase++).ToString();
            }
        }
    }
}
