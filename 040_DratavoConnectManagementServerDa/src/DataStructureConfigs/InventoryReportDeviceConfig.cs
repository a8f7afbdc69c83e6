/*
 * Maps InventoryReportDevice for Entity Framework Core. Each row points at one inventory report
 * and one inventory device through named foreign keys, and neither parent has a collection back to
 * these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class InventoryReportDeviceConfig : IEntityTypeConfiguration<InventoryReportDevice> {
        public void Configure(EntityTypeBuilder<InventoryReportDevice> builder) {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportDevices");

            // The property FirstTimeAtThisIP is stored in the column FirstTimeAtThisReport, as
            // mapped below, so the index name follows the column name.
            builder.HasIndex(e => e.FirstTimeAtThisIP, "IX_FirstTimeAtThisReport");

            builder.HasIndex(e => e.InventoryDeviceId, "IX_InventoryDeviceId");

            builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

            builder.HasIndex(e => e.LastTimeAtThisReport, "IX_LastTimeAtThisReport");

            // The columns are ordered Seen, then LastTimeAtThisReport. The anonymous member names
            // only pick the properties, and the index serves queries that filter or order on Seen
            // first and then on LastTimeAtThisReport.
            builder.HasIndex(e => new { Seen = e.Seen, LastTimeAtThisReport  = e.LastTimeAtThisReport }, "IX_OrderBySeenLastTime");

            builder.Property(x => x.FirstTimeAtThisIP)
                .HasColumnName("FirstTimeAtThisReport");

            builder.HasOne(d => d.InventoryDevice)
                .WithMany()
                .HasForeignKey(d => d.InventoryDeviceId)
                .HasConstraintName("FK_dbo.InventoryReportDevices_dbo.InventoryDevices_InventoryDeviceId");

            builder.HasOne(d => d.InventoryReport)
                .WithMany()
                .HasForeignKey(d => d.InventoryReportId)
                .HasConstraintName("FK_dbo.InventoryReportDevices_dbo.InventoryReports_InventoryReportId");
        }
    }
}
