/*
 * Maps the Rules table for SqExpress, storing each rule's definition and its latest evaluation
 * state together with the user who created it. Columns tagged SqModel("SqRulesEfDto") make up the
 * SqExpress model of that name. RuleJson and TransitionStateJson carry no tag, so they stay out of
 * that model.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblRules : TableBase {
        public TblRules() : this(Alias.Auto) {
        }

        public TblRules(Alias alias) : base("dbo", "Rules", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // The text columns in this table are nullable Unicode strings with no length given.
            Name = CreateNullableStringColumn(nameof(Name), null, true);
            Description = CreateNullableStringColumn(nameof(Description), null, true);
            RuleJson = CreateNullableStringColumn(nameof(RuleJson), null, true);
            RuleType = CreateInt32Column(nameof(RuleType));
            CreationDate = CreateDateTimeOffsetColumn(nameof(CreationDate));
            // CreatedBy must match an Id in TblSecurityUsers and gets its own index further down.
            CreatedBy = CreateInt32Column(nameof(CreatedBy), ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // LastFired, LastTransitionEval and LastEvaluationPassedDeviceIds are nullable, unlike
            // CreationDate and RuleType, so rows can be inserted without any value for them.
            LastFired = CreateNullableDateTimeOffsetColumn(nameof(LastFired));
            LastTransitionEval = CreateNullableBooleanColumn(nameof(LastTransitionEval));
            LastEvaluationPassedDeviceIds = CreateNullableStringColumn(nameof(LastEvaluationPassedDeviceIds), null, true);
            // New rows are active unless IsActive is set otherwise, because the column defaults to
            // true.
            IsActive = CreateBooleanColumn(nameof(IsActive), ColumnMeta.DefaultValue(true));
            TransitionStateJson = CreateNullableStringColumn(nameof(TransitionStateJson), null, true);

            AddIndex(CreatedBy);
        }

        [SqModel("SqRulesEfDto")]
        public Int32TableColumn Id { get; }

        [SqModel("SqRulesEfDto")]
        public NullableStringTableColumn Name { get; }

        public NullableStringTableColumn RuleJson { get; }

        [SqModel("SqRulesEfDto")]
        public NullableStringTableColumn Description { get; }

        [SqModel("SqRulesEfDto")]
        public Int32TableColumn RuleType { get; }

        [SqModel("SqRulesEfDto")]
        public DateTimeOffsetTableColumn CreationDate { get; }

        [SqModel("SqRulesEfDto")]
        public Int32TableColumn CreatedBy { get; }

        [SqModel("SqRulesEfDto")]
        public NullableDateTimeOffsetTableColumn LastFired { get; }

        [SqModel("SqRulesEfDto")]
        public NullableBooleanTableColumn LastTransitionEval { get; }

        [SqModel("SqRulesEfDto")]
        public NullableStringTableColumn LastEvaluationPassedDeviceIds { get; }

        [SqModel("SqRulesEfDto")]
        public BooleanTableColumn IsActive { get; }

        public NullableStringTableColumn TransitionStateJson { get; }

    }
}
