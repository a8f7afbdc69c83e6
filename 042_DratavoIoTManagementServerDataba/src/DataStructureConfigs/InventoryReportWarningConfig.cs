/*
 * Maps InventoryReportWarning for EF Core. A warning belongs to one InventoryReport and refers to
 * one ProtocolAdapter. Both foreign keys are indexed, and the key and constraint names are fixed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class InventoryReportWarningConfig : IEntityTypeConfiguration<InventoryReportWarning>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<InventoryReportWarning> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportWarnings");

        builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

        builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

        // Binding to the report's Warnings collection keeps that collection and InventoryReportId
        // as a single relationship.
        builder.HasOne(d => d.InventoryReport)
            .WithMany(p => p.Warnings)
            .HasForeignKey(d => d.InventoryReportId)
            .HasConstraintName("FK_dbo.InventoryReportWarnings_dbo.InventoryReports_InventoryReportId");

        // No navigation is declared on ProtocolAdapter, so warnings are only reachable from the
        // report or the warning itself.
        builder.HasOne(d => d.ProtocolAdapter)
            .WithMany()
            .HasForeignKey(d => d.ProtocolAdapterId)
            .HasConstraintName("FK_dbo.InventoryReportWarnings_dbo.ProtocolAdapters_ProtocolAdapterId");
    }
}
