/*
 * Describes dbo.RuleTypeEnumDetails, a lookup from a rule type id to optional text. The RuleType
 * column of the Rules table references this table.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.RuleTypeEnumDetails.</summary>
public class TblRuleTypeEnumDetails : TableBase
{
    public TblRuleTypeEnumDetails() : this(Alias.Auto) { }

    public TblRuleTypeEnumDetails(Alias alias) : base("dbo", "RuleTypeEnumDetails", alias)
    {
        // The key has no Identity, unlike most tables here, so every insert must supply Id itself.
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey());
        this.RuleTypeText = this.CreateNullableStringColumn("RuleTypeText");
    }

    public Int32TableColumn Id { get; }
    public NullableStringTableColumn RuleTypeText { get; }
}
