/*
 * Immutable partition record built by GetSlidingWindowInfoAsync: partition number, optional upper
 * boundary (null for the last partition) and used space in whole megabytes.
 */
using System;

namespace Dratavo.IoT.NetStandardCommon.Databases
{
    public class SqlSlidingWindowPartitionInfo
    {
        public int PartitionNumber { get; }
        public DateTimeOffset? BoundaryValue { get; }
        public long SpaceUsedMb { get; }

        public SqlSlidingWindowPartitionInfo(int partitionNumber, DateTimeOffset? boundaryValue, long spaceUsedMb)
        {
            PartitionNumber = partitionNumber;
            BoundaryValue = boundaryValue;
            SpaceUsedMb = spaceUsedMb;
        }
    }
}
