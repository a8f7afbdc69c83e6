/*
 * Holds, for one counter id, the last value used and the largest value available, both as unsigned
 * 64-bit numbers.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public class MacrosNumCounterRange
    {
        public MacrosCounterId CounterId
        {
            get; set;
        }

        public ulong LastUsedValue
        {
            get; set;
        }

        public ulong MaxAvailableValue
        {
            get; set;
        }
    }
}
