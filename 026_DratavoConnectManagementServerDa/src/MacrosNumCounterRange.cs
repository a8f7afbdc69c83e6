/*
 * For each counter, the last value handed out and the highest value available.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class MacrosNumCounterRange
    {
        public MacrosCounterId CounterId { get; set; }
        public ulong LastUsedValue { get; set; }
        public ulong MaxAvailableValue { get; set; }
    }
}
