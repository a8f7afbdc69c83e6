/*
 * Describes dbo.RuleHistories for SqExpress queries. Each row records a timestamp and an optional
 * action message for one rule, and RuleId links the row to the Rules table.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.RuleHistories.</summary>
public class TblRuleHistories : TableBase
{
    /// <summary>
    /// Chains to the alias constructor with Alias.Auto, so SqExpress picks the alias when none is
    /// given.
    /// </summary>
    public TblRuleHistories() : this(Alias.Auto) { }

    public TblRuleHistories(Alias alias) : base("dbo", "RuleHistories", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.RuleId = this.CreateInt32Column("RuleId", ColumnMeta.ForeignKey<TblRules>(t => t.Id));
        this.TimeStamp = this.CreateDateTimeOffsetColumn("TimeStamp");
        this.ActionMessage = this.CreateNullableStringColumn("ActionMessage");
        // Indexes RuleId so that all history rows for one rule can be found by that column.
        this.AddIndex(this.RuleId);
    }

    public Int32TableColumn Id { get; }
    public Int32TableColumn RuleId { get; }
    public DateTimeOffsetTableColumn TimeStamp { get; }
    public NullableStringTableColumn ActionMessage { get; }
}
