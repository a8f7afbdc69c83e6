/*
 * Configures the join entity that links a saved report query to the devices it covers. Each row
 * pairs one SavedReportQuery with one Device through two required foreign keys, and the pair
 * itself forms the key.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryToDeviceIdsConfig : IEntityTypeConfiguration<SavedReportQueryToDeviceIds>
    {
        public void Configure(EntityTypeBuilder<SavedReportQueryToDeviceIds> builder)
        {

            // The composite key makes each query and device pair unique. Adding device 7 to query
            // 3 twice is rejected as a duplicate key instead of creating a second row.
            builder.HasKey(e => new { e.SavedReportQueryId, e.DeviceId })
                .HasName("PK_dbo.SavedReportQueryToDeviceIds");

            builder.Property(e => e.SavedReportQueryId).IsRequired();

            builder.Property(e => e.DeviceId).IsRequired();

            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceIds_dbo.SavedReportQueries_SavedReportQueryId");

            // WithMany() with no argument means Device has no collection of these rows, so the
            // link is read from this entity.
            builder.HasOne(d => d.Device)
                .WithMany()
                .HasForeignKey(d => d.DeviceId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceIds_dbo.Device_DeviceId");
        }
    }
}
