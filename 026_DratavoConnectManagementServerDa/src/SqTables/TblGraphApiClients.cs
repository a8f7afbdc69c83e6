/*
 * Maps dbo.GraphApiClients, which holds client credentials (client id, secret, tenant id) together
 * with a reference id and a display name. Each row belongs to one TblIdentitySettings row through
 * IdentitySettingsId, so a single identity configuration can own several clients.
 */
using SqExpress;
using System.Data.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblGraphApiClients : TableBase
    {
        public TblGraphApiClients(): this(Alias.Auto)
        {
        }
        public TblGraphApiClients(Alias alias): base("dbo", "GraphApiClients", alias)
        {
            this.Id = base.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // The index added at the end of the constructor on this column serves queries that
            // fetch all clients under one identity settings row.
            this.IdentitySettingsId = base.CreateInt32Column("IdentitySettingsId", ColumnMeta.ForeignKey<TblIdentitySettings>(t => t.Id));
            this.ReferenceId = base.CreateNullableStringColumn("ReferenceId", 128, true, false, default);
            this.Name = base.CreateNullableStringColumn("Name", 256, true, false, default);
            // ClientId, ClientSecret and TenantId are each capped at 128 characters and may be
            // null.
            this.ClientId = base.CreateNullableStringColumn("ClientId", 128, true, false, default);
            this.ClientSecret = base.CreateNullableStringColumn("ClientSecret", 128, true, false, default);
            this.TenantId = base.CreateNullableStringColumn("TenantId", 128, true, false, default);
            base.AddIndex(IdentitySettingsId);
        }
        public Int32TableColumn Id { get; }
        public Int32TableColumn IdentitySettingsId { get; }
        public NullableStringTableColumn ReferenceId { get; }
        public NullableStringTableColumn Name { get; }
        public NullableStringTableColumn ClientId { get; }
        public NullableStringTableColumn ClientSecret { get; }
        public NullableStringTableColumn TenantId { get; }
    }
}
