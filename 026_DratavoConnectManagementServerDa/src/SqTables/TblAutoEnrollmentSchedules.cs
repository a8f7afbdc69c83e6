/*
 * Maps dbo.AutoEnrollmentSchedules for SqExpress: the constructor creates each column on TableBase
 * and the properties expose them for query code. Id is an identity primary key assigned by the
 * database on insert.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblAutoEnrollmentSchedules : TableBase
    {
        public TblAutoEnrollmentSchedules() : this(Alias.Auto)
        {
        }

        public TblAutoEnrollmentSchedules(Alias alias) : base("dbo", "AutoEnrollmentSchedules", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // EnrollmentRuleId is a plain non-null Int32; no foreign key is declared here, so the
            // schema does not tie it to another table.
            this.EnrollmentRuleId = this.CreateInt32Column("EnrollmentRuleId");
            this.FrequencyInMinutes  = this.CreateInt32Column("FrequencyInMinutes");
            this.StartDateTime = this.CreateDateTimeOffsetColumn("StartDateTime");
            // IsDisabled and HasRun default to false, so a new schedule starts enabled and not yet
            // run unless the insert says otherwise.
            this.IsDisabled  = this.CreateBooleanColumn("IsDisabled", ColumnMeta.DefaultValue(false));
            this.HasRun  = this.CreateBooleanColumn("HasRun", ColumnMeta.DefaultValue(false));
            this.SearchParametersJson = this.CreateNullableStringColumn("SearchParametersJson", null, true, false, null);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn EnrollmentRuleId { get; }

        public Int32TableColumn FrequencyInMinutes { get; }

        public DateTimeOffsetTableColumn StartDateTime { get; }
        
        public BooleanTableColumn IsDisabled { get; }

        public BooleanTableColumn HasRun { get; } // Only applies for 'one-off' type schedules

        public NullableStringTableColumn SearchParametersJson { get; }
    }
}
