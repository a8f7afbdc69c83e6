/*
 * Immutable description of one partition: its number, an optional boundary and the space used in
 * MB. With a null boundary, ToString gives for example [Partition #3 - Boundary:  - SpaceUsed:
 * 120Mb].
 */
namespace Dratavo.Connect.Common.Databases;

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

    public override string ToString()
    {
        return $"[Partition #{PartitionNumber} - Boundary: {BoundaryValue} - SpaceUsed: {SpaceUsedMb}Mb]";
    }
}
