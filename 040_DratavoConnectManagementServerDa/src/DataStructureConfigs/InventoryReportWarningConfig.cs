/*
 * Maps InventoryReportWarning for Entity Framework Core, with indexed, named foreign keys to an
 * inventory report and to a protocol adapter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class InventoryReportWarningConfig : IEntityTypeConfiguration<InventoryReportWarning> {
        public void Configure(EntityTypeBuilder<InventoryReportWarning> builder) {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportWarnings");

            builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

            builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

            // The inverse is the report's Warnings collection, so EF fills and fixes up that
            // collection from InventoryReportId.
            builder.HasOne(d => d.InventoryReport)
                .WithMany(p => p.Warnings)
                .HasForeignKey(d => d.InventoryReportId)
                .HasConstraintName("FK_dbo.InventoryReportWarnings_dbo.InventoryReports_InventoryReportId");

            // Only this side has a navigation; ProtocolAdapter holds no list of warnings.
            builder.HasOne(d => d.ProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolAdapterId)
                .HasConstraintName("FK_dbo.InventoryReportWarnings_dbo.ProtocolAdapters_ProtocolAdapterId");
        }
    }
}
