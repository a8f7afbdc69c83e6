/*
 * Describes the dbo.Logs table and its indexes for SqExpress. Unlike the other tables, Id is an
 * Int64 identity without a primary key marker, and every other column is nullable. The columns are
 * created before the index calls because those calls take the column objects.
 */
using System;
using SqExpress;

namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public class TblLogs : TableBase
	{
		public TblLogs() 
			:this(Alias.Auto)
		{
		}

		public TblLogs(Alias alias) 
			:base(@"dbo", @"Logs", alias)
		{
			Id = CreateInt64Column(@"Id", ColumnMeta.Identity());
			// The number is the maximum length, and null gives no fixed length. The first group of
			// columns passes false as the flag and the DeviceId through ProtocolInstanceId group
			// passes true; in SqExpress this flag selects Unicode storage.
			ComponentId = CreateNullableStringColumn(@"ComponentId", 50, false);
			Domain = CreateNullableStringColumn(@"Domain", 100, false);
			Exception = CreateNullableStringColumn(@"Exception", null, false);
			Identity = CreateNullableStringColumn(@"Identity", 256, false);
			Level = CreateNullableStringColumn(@"Level", 15, false);
			LoggerName = CreateNullableStringColumn(@"LoggerName", null, false);
			Message = CreateNullableStringColumn(@"Message", null, false);
			ThreadName = CreateNullableStringColumn(@"ThreadName", 256, false);
			TimeStamp = CreateNullableDateTimeOffsetColumn(@"TimeStamp");
			UserName = CreateNullableStringColumn(@"UserName", 512, false);
			TransactionId = CreateNullableInt32Column(@"TransactionId");
			DeviceId = CreateNullableStringColumn(@"DeviceId", 256, true);
			DeviceTypeId = CreateNullableStringColumn(@"DeviceTypeId", 256, true);
			MessageId = CreateNullableStringColumn(@"MessageId", 256, true);
			ProtocolId = CreateNullableStringColumn(@"ProtocolId", 256, true);
			ProtocolInstanceId = CreateNullableStringColumn(@"ProtocolInstanceId", 256, true);

			// The clustered index orders rows by TimeStamp and then Id, so the identity separates
			// entries that share a time. The Level-then-TimeStamp index lets a lookup by level
			// return rows already in time order.
			AddClusteredIndex(TimeStamp, Id);
			AddIndex(Level, TimeStamp);
			AddIndex(TimeStamp);
		}

		public Int64TableColumn Id { get; }

		public NullableStringTableColumn ComponentId { get; }

		public NullableStringTableColumn Domain { get; }

		public NullableStringTableColumn Exception { get; }

		public NullableStringTableColumn Identity { get; }

		public NullableStringTableColumn Level { get; }

		public NullableStringTableColumn LoggerName { get; }

		public NullableStringTableColumn Message { get; }

		public NullableStringTableColumn ThreadName { get; }

		public NullableDateTimeOffsetTableColumn TimeStamp { get; }

		public NullableStringTableColumn UserName { get; }

		public NullableInt32TableColumn TransactionId { get; }

		public NullableStringTableColumn DeviceId { get; }

		public NullableStringTableColumn DeviceTypeId { get; }

		public NullableStringTableColumn MessageId { get; }

		public NullableStringTableColumn ProtocolId { get; }

		public NullableStringTableColumn ProtocolInstanceId { get; }
	}
}
