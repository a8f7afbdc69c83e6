/*
 * Describes dbo.Rules for SqExpress. Each row holds one rule: its name, description, JSON
 * definition and type, its last evaluation state, and its audit fields. RuleType points to
 * RuleTypeEnumDetails, and CreatedBy and ModifiedBy both point to SecurityUsers. RuleHistories
 * rows point back here through RuleId.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.Rules.</summary>
public class TblRules : TableBase
{
    public TblRules() : this(Alias.Auto) { }

    public TblRules(Alias alias) : base("dbo", "Rules", alias)
    {
        // Identity key: the database assigns Id on insert, so inserts should leave it out.
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.Name = this.CreateNullableStringColumn("Name");
        this.Description = this.CreateNullableStringColumn("Description");
        this.RuleJson = this.CreateNullableStringColumn("RuleJson");
        this.RuleType = this.CreateInt32Column("RuleType", ColumnMeta.ForeignKey<TblRuleTypeEnumDetails>(t => t.Id));
        this.CreationDate = this.CreateDateTimeOffsetColumn("CreationDate");
        this.CreatedBy = this.CreateInt32Column("CreatedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
        this.LastFired = this.CreateNullableDateTimeOffsetColumn("LastFired");
        this.LastTransitionEval = this.CreateNullableBooleanColumn("LastTransitionEval");
        this.LastEvaluationPassedDeviceIds = this.CreateNullableStringColumn("LastEvaluationPassedDeviceIds");
        // IsActive defaults to true, so a rule inserted without this column starts out active.
        this.IsActive = this.CreateBooleanColumn("IsActive", ColumnMeta.DefaultValue(true));
        this.TransitionStateJson = this.CreateNullableStringColumn("TransitionStateJson");
        this.ModifiedBy = this.CreateInt32Column("ModifiedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
        // ModifiedDate is non-null but has a literal default, the smallest DateTimeOffset value at
        // offset zero. An insert that omits the column stores that minimum instead of failing.
        this.ModifiedDate = this.CreateDateTimeOffsetColumn("ModifiedDate", ColumnMeta.DefaultValue("0001-01-01T00:00:00.0000000+00:00"));
        // CreatedBy and ModifiedBy each get an index, so rules can be filtered by either user
        // column.
        this.AddIndex(this.CreatedBy);
        this.AddIndex(this.ModifiedBy);
    }

    /// <summary>
    /// Properties tagged SqModel("SqRulesEfDto") make up that generated model. RuleJson and
    /// TransitionStateJson carry no tag, so they are left out of it.
    /// </summary>
    [SqModel("SqRulesEfDto")] public Int32TableColumn Id { get; }
    [SqModel("SqRulesEfDto")] public NullableStringTableColumn Name { get; }
    public NullableStringTableColumn RuleJson { get; }
    [SqModel("SqRulesEfDto")] public NullableStringTableColumn Description { get; }
    [SqModel("SqRulesEfDto")] public Int32TableColumn RuleType { get; }
    [SqModel("SqRulesEfDto")] public DateTimeOffsetTableColumn CreationDate { get; }
    [SqModel("SqRulesEfDto")] public Int32TableColumn CreatedBy { get; }
    [SqModel("SqRulesEfDto")] public NullableDateTimeOffsetTableColumn LastFired { get; }
    [SqModel("SqRulesEfDto")] public NullableBooleanTableColumn LastTransitionEval { get; }
    [SqModel("SqRulesEfDto")] public NullableStringTableColumn LastEvaluationPassedDeviceIds { get; }
    [SqModel("SqRulesEfDto")] public BooleanTableColumn IsActive { get; }
    public NullableStringTableColumn TransitionStateJson { get; }
    [SqModel("SqRulesEfDto")] public Int32TableColumn ModifiedBy { get; }
    [SqModel("SqRulesEfDto")] public DateTimeOffsetTableColumn ModifiedDate { get; }
}
