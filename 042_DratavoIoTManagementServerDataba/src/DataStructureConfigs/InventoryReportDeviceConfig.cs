/*
 * Maps the InventoryReportDevice entity onto its table for EF Core, which calls Configure while
 * building the model. It sets the key, five named indexes, a property whose column has a different
 * name, and two one-way links to InventoryDevice and InventoryReport. The explicit key, index and
 * constraint names are used as given in the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class InventoryReportDeviceConfig : IEntityTypeConfiguration<InventoryReportDevice>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<InventoryReportDevice> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReportDevices");


        // The index targets the FirstTimeAtThisIP property, whose column is renamed below.
        // Changing either line alone leaves the index and the column out of step.
        builder.HasIndex(e => e.FirstTimeAtThisIP, "IX_FirstTimeAtThisReport");

        builder.HasIndex(e => e.InventoryDeviceId, "IX_InventoryDeviceId");

        builder.HasIndex(e => e.InventoryReportId, "IX_InventoryReportId");

        builder.HasIndex(e => e.LastTimeAtThisReport, "IX_LastTimeAtThisReport");

        // Column order matters: Seen comes first, so the index fits queries that filter or sort by
        // Seen and then by LastTimeAtThisReport.
        builder.HasIndex(e => new { e.Seen, e.LastTimeAtThisReport }, "IX_OrderBySeenLastTime");

        builder.Property(x => x.FirstTimeAtThisIP)
            .HasColumnName("FirstTimeAtThisReport");

        // WithMany() with no argument means InventoryDevice has no collection back to report rows.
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
