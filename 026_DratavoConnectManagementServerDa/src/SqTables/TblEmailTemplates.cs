/*
 * Maps dbo.EmailTemplates, rows holding an optional subject and body, a required recipients
 * string, and an optional link to a row of TblRules.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblEmailTemplates : TableBase
    {
        public TblEmailTemplates() : this(Alias.Auto)
        {
        }

        public TblEmailTemplates(Alias alias) : base("dbo", "EmailTemplates", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            Subject = CreateNullableStringColumn(nameof(Subject), null, true);
            TextBody = CreateNullableStringColumn(nameof(TextBody), null, true);
            // RuleId is nullable, so a template can exist without a rule; its index serves lookups
            // of the templates for one rule.
            RuleId = CreateNullableInt32Column(nameof(RuleId), ColumnMeta.ForeignKey<TblRules>(t => t.Id));
            // RecipientsString is required and given no fixed size, so inserts must set it.
            RecipientsString = CreateStringColumn(nameof(RecipientsString), null, true);
            AddIndex(RuleId);
        }

        public Int32TableColumn Id { get; }
        public NullableStringTableColumn Subject { get; }
        public NullableStringTableColumn TextBody { get; }
        public NullableInt32TableColumn RuleId { get; }
        public StringTableColumn RecipientsString { get; }
    }
}
