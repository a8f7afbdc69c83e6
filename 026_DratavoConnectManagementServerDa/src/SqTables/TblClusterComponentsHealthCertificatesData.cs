/*
 * Maps dbo.ClusterComponentsHealthCertificatesData for SqExpress. Each row holds certificate
 * fields (thumbprint, name, expiry, type, protocol, port and two connected-component values) and
 * belongs to one TblClusterComponentsHealthState row through ComponentStateId. Columns are created
 * in the constructor and exposed as get-only properties. The only index is on that foreign key.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblClusterComponentsHealthCertificatesData : TableBase
    {
        public TblClusterComponentsHealthCertificatesData() : this(Alias.Auto)
        {
        }

        public TblClusterComponentsHealthCertificatesData(Alias alias) : base("dbo", "ClusterComponentsHealthCertificatesData", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Required foreign key to TblClusterComponentsHealthState.Id. Nothing makes it unique,
            // so many rows can share one state row.
            this.ComponentStateId = this.CreateInt32Column("ComponentStateId", ColumnMeta.ForeignKey<TblClusterComponentsHealthState>(fk => fk.Id));
            this.Thumbprint = this.CreateNullableStringColumn("Thumbprint");
            this.CertificateName = this.CreateNullableStringColumn("CertificateName");
            // Only Thumbprint and CertificateName may be null. ExpiryDate and the five integer
            // columns after it must be set on every insert.
            this.ExpiryDate = this.CreateDateTimeOffsetColumn("ExpiryDate");
            this.CertificateType = this.CreateInt32Column("CertificateType");
            this.Protocol = this.CreateInt32Column("Protocol");
            this.ComponentConnectedFrom = this.CreateInt32Column("ComponentConnectedFrom");
            this.ComponentConnectedTo = this.CreateInt32Column("ComponentConnectedTo");
            // Stored as a 32-bit integer with no range limit declared in this mapping.
            this.Port = this.CreateInt32Column("Port");

            this.AddIndex(this.ComponentStateId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn ComponentStateId { get; }

        public NullableStringTableColumn Thumbprint { get; }

        public NullableStringTableColumn CertificateName { get; }

        public DateTimeOffsetTableColumn ExpiryDate { get; }

        public Int32TableColumn CertificateType { get; }
        
        public Int32TableColumn Protocol { get; }

        public Int32TableColumn ComponentConnectedFrom { get; }

        public Int32TableColumn ComponentConnectedTo { get; }

        public Int32TableColumn Port { get; }
    }
}
