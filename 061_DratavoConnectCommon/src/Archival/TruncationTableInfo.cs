/*
 * Names a table and its partitioning objects, filling missing names from the table name.
 */
namespace Dratavo.Connect.Common.Archival
{
	public class TruncationTableInfo
	{
		private const string PartitionFunctionNameTemplate = "{0}_SlidingWindowPF";
		private const string PartitionSchemaNameTemplate = "{0}_SlidingWindowPS";

		public string TableName { get; }
		public string PartitioningColumnName { get; }
		public string PartitionFunctionName { get; }
		public string PartitionSchemaName { get; }

		public TruncationTableInfo(
			string tableName,
			string? partitioningColumnName = null,
			string? partitionFunctionName = null,
			string? partitionSchemaName = null)
		{
			TableName = tableName;
			// Defaults to a column named "TimeStamp" when none is given.
			PartitioningColumnName = partitioningColumnName ?? "TimeStamp";
			// Example: table "Orders" gives "Orders_SlidingWindowPF", and the line below gives
			// "Orders_SlidingWindowPS".
			PartitionFunctionName = partitionFunctionName ?? string.Format(PartitionFunctionNameTemplate, tableName);
			PartitionSchemaName = partitionSchemaName ?? string.Format(PartitionSchemaNameTemplate, tableName);
		}
	}
}
