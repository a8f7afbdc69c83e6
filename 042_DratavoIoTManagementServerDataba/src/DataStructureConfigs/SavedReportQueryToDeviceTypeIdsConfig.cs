/*
 * Configures the join entity that links a saved report query to device types. Each row pairs one
 * SavedReportQuery with one device type through two required foreign keys, and the pair forms the
 * key.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryToDeviceTypeIdsConfig : IEntityTypeConfiguration<SavedReportQueryToDeviceTypeIds>
    {
        public void Configure(EntityTypeBuilder<SavedReportQueryToDeviceTypeIds> builder)
        {

            // The composite key on SavedReportQueryId and DeviceTypeId allows each device type to
            // appear only once per query, with no separate Id column.
            builder.HasKey(e => new { e.SavedReportQueryId, e.DeviceTypeId })
                .HasName("PK_dbo.SavedReportQueryToDeviceTypeIds");

            builder.Property(e => e.SavedReportQueryId).IsRequired();

            builder.Property(e => e.DeviceTypeId).IsRequired();

            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.SavedReportQueries_SavedReportQueryId");

            // The Devicetype navigation uses DeviceTypeId as its key, so once the constraint
            // exists each row must point at an existing device type row.
            builder.HasOne(d => d.Devicetype)
                .WithMany()
                .HasForeignKey(d => d.DeviceTypeId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.DeviceType_DeviceTypeId");
        }
    }
}
