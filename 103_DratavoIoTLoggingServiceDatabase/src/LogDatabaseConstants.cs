/*
 * Holds one shared lock identifier, formatted once as connect_bulkCopy_partition_lock_for_Logging.
 */
namespace Dratavo.IoT.LoggingService.Database
{
    public class LogDatabaseConstants
    {
        public static readonly string PartitionSyncLockId = string.Format("connect_bulkCopy_partition_lock_for_{0}", "Logging");
    }
}
