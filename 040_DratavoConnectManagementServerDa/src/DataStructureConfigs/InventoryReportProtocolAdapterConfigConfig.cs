/*
 * Maps InventoryReportProtocolAdapterConfig for Entity Framework Core. Each row ties one inventory
 * report to one protocol adapter through named foreign keys, and both key columns are indexed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class InventoryReportProtocolAdapterConfigConfig : IEntityTypeConfiguration<InventoryReportProtocolAdapterConfig> {
        public void Configure(EntityTypeBuilder<InventoryReportProtocolAdapterConfig> builder) {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportProtocolAdapterConfigs");

            builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

            builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

            // Pairing with ProtocolAdapterSelection makes this foreign key the one EF uses to fill
            // a report's ProtocolAdapterSelection collection.
            builder.HasOne(d => d.InventoryReport)
                .WithMany(p => p.ProtocolAdapterSelection)
                .HasForeignKey(d => d.InventoryReportId)
                .HasConstraintName("FK_dbo.InventoryReportProtocolAdapterConfigs_dbo.InventoryReports_InventoryReportId");

            // WithMany() with no argument leaves ProtocolAdapter without a collection of these
            // rows.
            builder.HasOne(d => d.ProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolAdapterId)
                .HasConstraintName("FK_dbo.InventoryReportProtocolAdapterConfigs_dbo.ProtocolAdapters_ProtocolAdapterId");
        }
    }
}
