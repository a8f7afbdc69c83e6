/*
 * Maps InventoryReportProtocolAdapterConfig for EF Core. Each row joins one InventoryReport to one
 * ProtocolAdapter. The report side has a navigation collection back to these rows; the adapter
 * side has none. The key, index and foreign key names are given explicitly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class InventoryReportProtocolAdapterConfigConfig : IEntityTypeConfiguration<InventoryReportProtocolAdapterConfig>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<InventoryReportProtocolAdapterConfig> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportProtocolAdapterConfigs");

        builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

        builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

        // Naming p.ProtocolAdapterSelection ties that collection to this foreign key as one
        // relationship. Left out, EF would infer a second relationship for the collection.
        builder.HasOne(d => d.InventoryReport)
            .WithMany(p => p.ProtocolAdapterSelection)
            .HasForeignKey(d => d.InventoryReportId)
            .HasConstraintName("FK_dbo.InventoryReportProtocolAdapterConfigs_dbo.InventoryReports_InventoryReportId");

        // A one-way link: ProtocolAdapter holds no collection of these rows.
        builder.HasOne(d => d.ProtocolAdapter)
            .WithMany()
            .HasForeignKey(d => d.ProtocolAdapterId)
            .HasConstraintName("FK_dbo.InventoryReportProtocolAdapterConfigs_dbo.ProtocolAdapters_ProtocolAdapterId");
    }
}
