/*
 * Describes the dbo.StoredPropertyDeviceTypes table for SqExpress queries as a link table, where
 * each row pairs one stored property row with one device type row through two Int32 foreign keys.
 * Each key column gets its own non-unique index, and no unique index covers the pair.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblStoredPropertyDeviceTypes : global::SqExpress.TableBase
    {
        /// <summary>
        /// Passes Alias.Auto, so SqExpress chooses the alias instead of the caller.
        /// </summary>
        public TblStoredPropertyDeviceTypes() : this(global::SqExpress.Alias.Auto)
        {
        }
        
        public TblStoredPropertyDeviceTypes(global::SqExpress.Alias alias) : base(@"dbo", @"StoredPropertyDeviceTypes", alias)
        {
            // As an identity primary key, Id is filled by the database on insert.
            this.Id = base.CreateInt32Column(@"Id", global::SqExpress.ColumnMeta.PrimaryKey().Identity());
            this.StoredPropertyId = base.CreateInt32Column(@"StoredPropertyId", global::SqExpress.ColumnMeta.ForeignKey<TblStoredProperties>(t => t.Id));
            this.DeviceTypeId = base.CreateInt32Column(@"DeviceTypeId", global::SqExpress.ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            this.AddIndex(this.DeviceTypeId);
            this.AddIndex(this.StoredPropertyId);
        }
        
        public global::SqExpress.Int32TableColumn Id { get; }
        
        public global::SqExpress.Int32TableColumn StoredPropertyId { get; }
        
        public global::SqExpress.Int32TableColumn DeviceTypeId { get; }
    }
}
