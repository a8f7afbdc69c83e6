namespace Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers
{
    public static class TransactionHelper
    {
        private static readonly object LockingObject = new object();
        private static uint transactionBase = 0;

        public static string GetTransactionId()
        {
            // lock object during transaction id creation to prevent Id collision
            lock (LockingObject)
            {
                // Use 0xFFFFFF as unique Id range
                if (transactionBase > 0xFFFFFF)
                {
                    transactionBase = 0;
                }

                // The high bit is always set, so ids run from 2147483648 to 2164260863 and then
                // wrap. For example, base 5 gives "2147483653".
                return (transactionBase++ | 0x80000000u).ToString();
            }
        }
    }
}
