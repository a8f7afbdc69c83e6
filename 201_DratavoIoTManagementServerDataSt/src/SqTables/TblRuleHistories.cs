/*
 * Maps dbo.RuleHistories in the IoT data-structures namespace. Each row records a timestamp and an
 * optional action message against a rule, through a required, indexed foreign key to TblRules.Id.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables
{
    public class TblRuleHistories : SqExpress.TableBase
    {
        public TblRuleHistories()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblRuleHistories(SqExpress.Alias @alias)
            : base("dbo", "RuleHistories", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            RuleId = base.CreateInt32Column("RuleId", SqExpress.ColumnMeta.ForeignKey<TblRules>(t => t.Id));
            // Required DateTimeOffset with no default, so each history entry carries an explicit
            // time with its offset.
            TimeStamp = base.CreateDateTimeOffsetColumn("TimeStamp");
            ActionMessage = base.CreateNullableStringColumn("ActionMessage");
            base.AddIndex(RuleId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn RuleId { get; }
        public SqExpress.DateTimeOffsetTableColumn TimeStamp { get; }
        public SqExpress.NullableStringTableColumn ActionMessage { get; }
    }
}
