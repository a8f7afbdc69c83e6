/*
 * Maps dbo.ApiRefreshTokens for SqExpress, linking each token row to a TblSecurityUsers row and
 * optionally to a TblApiClients row through foreign keys. The constructor creates the columns and
 * indexes; the properties expose them to query code.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblApiRefreshTokens : TableBase
    {
        public TblApiRefreshTokens() : this(Alias.Auto)
        {
        }

        public TblApiRefreshTokens(Alias alias) : base("dbo", "ApiRefreshTokens", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.UserId = this.CreateInt32Column("UserId", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // Passing null as the size gives these string columns no length cap.
            this.RefreshTokenHandle = this.CreateNullableStringColumn("RefreshTokenHandle", null, true, false, null);
            this.RefreshToken = this.CreateNullableStringColumn("RefreshToken", null, true, false, null);
            // The property is ApiClientId but the database column is ApiClient_Id, so raw SQL must
            // use the underscored name; the nullable type lets a token row have no client.
            this.ApiClientId = this.CreateNullableInt32Column("ApiClient_Id", ColumnMeta.ForeignKey<TblApiClients>(t => t.Id));
            this.CreationDate = this.CreateDateTimeOffsetColumn("CreationDate", ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"));
            
            this.AddIndex(this.ApiClientId);
            this.AddIndex(this.UserId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn UserId { get; }

        public NullableStringTableColumn RefreshTokenHandle { get; }

        public NullableStringTableColumn RefreshToken { get; }

        public NullableInt32TableColumn ApiClientId { get; }

        public DateTimeOffsetTableColumn CreationDate { get; }
    }
}
