using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables
{
    public class TblActionResultHistories : TableBase
    {
        public TblActionResultHistories() : this(Alias.Auto)
        {

        }
        /// <summary>
        /// Each row records one action result and belongs to one rule history row.
        /// </summary>
        public TblActionResultHistories(Alias alias) : base("dbo", "ActionResultHistories", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // DateTimeOffset keeps the offset along with the time, so timestamps from different
            // zones still compare in order.
            TimeStamp = CreateDateTimeOffsetColumn(nameof(TimeStamp));
            ActionMessage = CreateStringColumn(nameof(ActionMessage), null, isUnicode: true);
            // Device names are stored in a single string, not in a child table, so they cannot be
            // joined or filtered individually through this schema.
            DeviceNamesString = CreateStringColumn(nameof(DeviceNamesString), null, isUnicode: true);
            // The result type is stored as a bare integer with no constraint, so the database
            // accepts any int value.
            ActionResultType = CreateInt32Column(nameof(ActionResultType));
            // Must match an existing TblRuleHistories.Id, so the rule history row has to be
            // written before its action results.
            RuleHistoryId = CreateInt32Column(nameof(RuleHistoryId), ColumnMeta.ForeignKey<TblRuleHistories>(t => t.Id));
            // CustomMessage is the only nullable text column here. ActionMessage and
            // DeviceNamesString must always have a value.
            CustomMessage = CreateNullableStringColumn(nameof(CustomMessage), null, isUnicode: true);

            // The index supports loading all action results for a given rule run.
            AddIndex(RuleHistoryId);
        }

        /// <summary>
        /// Action result history ID.
        /// </summary>
        public Int32TableColumn Id { get; }

        /// <summary>
        /// The time stamp of the action.
        /// </summary>
        public DateTimeOffsetTableColumn TimeStamp { get; }

        /// <summary>
        /// The message output of the action history. 
        /// </summary>
        public StringTableColumn ActionMessage { get; }

        /// <summary>
        /// The device names involved in the action.
        /// </summary>
        public StringTableColumn DeviceNamesString { get; }

        /// <summary>
        /// The action result type.
        /// </summary>
        public Int32TableColumn ActionResultType { get; }

        /// <summary>
        /// The id of the rule history associated with the action. 
        /// </summary>
        public Int32TableColumn RuleHistoryId { get; }

        /// <summary>
        /// Custom message to be added to the history.
        /// </summary>
        public NullableStringTableColumn CustomMessage { get; }
    }
}
