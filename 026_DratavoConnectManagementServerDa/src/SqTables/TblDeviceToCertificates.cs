/*
 * Maps dbo.DeviceToCertificates, which links rows of TblDevices to rows of TblCertificates, each
 * link carrying an association time plus a deployment status and time.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceToCertificates : TableBase
    {
        public TblDeviceToCertificates() : this(Alias.Auto)
        {
        }

        public TblDeviceToCertificates(Alias alias) : base("dbo", "DeviceToCertificates", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            DeviceId = CreateInt32Column(nameof(DeviceId), ColumnMeta.ForeignKey<TblDevices>(t => t.Id));
            CertificateId = CreateInt32Column(nameof(CertificateId), ColumnMeta.ForeignKey<TblCertificates>(t => t.Id));
            // DeploymentDateTime is nullable while AssociationDateTime is required, so a link can
            // exist with no deployment time recorded.
            DeploymentDateTime = CreateNullableDateTimeOffsetColumn(nameof(DeploymentDateTime));
            DeploymentStatus = CreateInt32Column(nameof(DeploymentStatus));
            AssociationDateTime = CreateDateTimeOffsetColumn(nameof(AssociationDateTime));
            // Each foreign key column gets its own index for lookups from either side; no unique
            // constraint covers the device and certificate pair.
            AddIndex(CertificateId);
            AddIndex(DeviceId);
        }

        public Int32TableColumn Id { get; }
        public Int32TableColumn DeviceId { get; }
        public Int32TableColumn CertificateId { get; }
        public NullableDateTimeOffsetTableColumn DeploymentDateTime { get; }
        public Int32TableColumn DeploymentStatus { get; }
        public DateTimeOffsetTableColumn AssociationDateTime { get; }
    }
}
