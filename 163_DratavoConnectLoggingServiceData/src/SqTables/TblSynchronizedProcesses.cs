/*
 * Describes dbo.SynchronizedProcesses, with one row per ProcessId string, a required InProgress
 * flag and optional last start and finish times.
 */
using SqExpress;

namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public class TblSynchronizedProcesses : TableBase
	{
		public TblSynchronizedProcesses() 
			:this(Alias.Auto)
		{
		}

		public TblSynchronizedProcesses(Alias alias) 
			:base(@"dbo", @"SynchronizedProcesses", alias)
		{
			// ProcessId is the primary key but not an identity, so every insert must supply it;
			// its length is capped at 120.
			ProcessId = CreateStringColumn(@"ProcessId", 120, true, false, ColumnMeta.PrimaryKey());
			InProgress = CreateBooleanColumn(@"InProgress");
			LastStartTime = CreateNullableDateTimeOffsetColumn(@"LastStartTime");
			LastFinishTime = CreateNullableDateTimeOffsetColumn(@"LastFinishTime");
		}

		public StringTableColumn ProcessId { get; }

		public BooleanTableColumn InProgress { get; }

		public NullableDateTimeOffsetTableColumn LastStartTime { get; }

		public NullableDateTimeOffsetTableColumn LastFinishTime { get; }
	}
}
