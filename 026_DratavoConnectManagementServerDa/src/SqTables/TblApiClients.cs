/*
 * Maps dbo.ApiClients for SqExpress: the constructor creates the columns on TableBase and the
 * properties expose them for queries. Id is an identity primary key, so the database assigns it on
 * insert.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    /// <summary>
    /// Credentials for API clients
    /// </summary>
    public class TblApiClients : TableBase
    {
        public TblApiClients() : this(Alias.Auto)
        {
        }

        public TblApiClients(Alias alias) : base("dbo", "ApiClients", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Description, ClientId and ClientSecret are nullable Unicode strings of at most 100
            // characters each, so a longer value will not fit the column.
            this.Description = this.CreateNullableStringColumn("Description", 100, true, false, null);
            this.IsEnabled = this.CreateBooleanColumn("IsEnabled");
            this.ClientId = this.CreateNullableStringColumn("ClientId", 100, true, false, null);
            this.ClientSecret = this.CreateNullableStringColumn("ClientSecret", 100, true, false, null);
            // IsEditable, LoginTimeoutInMin and Category have database defaults of false, 0 and 0,
            // so inserts that omit them get those values; IsEnabled has no default and must be
            // given.
            this.IsEditable = this.CreateBooleanColumn("IsEditable", ColumnMeta.DefaultValue(false));
            this.LoginTimeoutInMin = this.CreateInt32Column("LoginTimeoutInMin", ColumnMeta.DefaultValue(0));
            this.Category = this.CreateInt32Column("Category", ColumnMeta.DefaultValue(0));
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Description { get; }

        public BooleanTableColumn IsEnabled { get; }

        public NullableStringTableColumn ClientId { get; }

        public NullableStringTableColumn ClientSecret { get; }

        public BooleanTableColumn IsEditable { get; }

        public Int32TableColumn LoginTimeoutInMin { get; }

        public Int32TableColumn Category { get; }
    }
}
