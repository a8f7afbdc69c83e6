/*
 * Holds the names needed to truncate one partitioned table, filling any unset name from the table
 * name.
 */
namespace Dratavo.IoT.Common.Archival;

public class TruncationTableInfo
{
	private const string PartitionFunctionNameTemplate = "{0}_SlidingWindowPF";
	private const string PartitionSchemaNameTemplate = "{0}_SlidingWindowPS";

	public string TableName { get; }
	public string PartitioningColumnName { get; }
	public string PartitionFunctionName { get; }
	public string PartitionSchemaName { get; }

	public TruncationTableInfo(string tableName, string partitioningColumnName = null, string partitionFunctionName = null, string partitionSchemaName = null)
	{
		TableName = tableName;
		PartitioningColumnName = partitioningColumnName ?? "TimeStamp";
		// For table "Events", the defaults become "Events_SlidingWindowPF" and
		// "Events_SlidingWindowPS", and the partitioning column defaults to "TimeStamp".
		PartitionFunctionName = partitionFunctionName ?? string.Format(PartitionFunctionNameTemplate, tableName);
		PartitionSchemaName = partitionSchemaName ?? string.Format(PartitionSchemaNameTemplate, tableName);
	}
}
