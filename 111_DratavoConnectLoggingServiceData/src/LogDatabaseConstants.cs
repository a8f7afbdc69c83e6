/*
 * Holds a single shared lock name, formatted once when the type initializes.
 */
namespace Dratavo.Connect.LoggingService.Database
{
    public class LogDatabaseConstants
    {
        public static readonly string PartitionSyncLockId = string.Format("connect_bulkCopy_partition_lock_for_{0}", "Logging");
    }
}
