/*
 * Maps CertificateHistoryDbView onto the DeviceCertificatesView database view and links each row
 * to its Device through DeviceId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateHistoryDbViewConfig
        : IEntityTypeConfiguration<CertificateHistoryDbView>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<CertificateHistoryDbView> builder)
        {
            // Because of ToView, migrations do not create or alter DeviceCertificatesView, so the
            // view must already exist in the database.
            builder.ToView("DeviceCertificatesView");

            builder.HasOne(d => d.Device)
                .WithMany()
                .HasForeignKey(d => d.DeviceId);
        }

        #endregion
    }
}
