/*
 * Maps link rows between a cluster management server and the connected components it lists, with
 * one row for each pair of ManagementServerComponentId and ConnectedPaComponentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class ClusterManagementServerConnectedPaConfig : IEntityTypeConfiguration<ClusterManagementServerConnectedPa>
{
    public void Configure(EntityTypeBuilder<ClusterManagementServerConnectedPa> builder)
    {
        // The composite key rejects duplicate pairs. Its first column is also the foreign key to
        // ClusterManagementServers, which has no navigation back to these rows.
        builder.HasKey(e => new { e.ManagementServerComponentId, e.ConnectedPaComponentId })
            .HasName("PK_dbo.ClusterManagementServerConnectedPas");

        builder.HasIndex(e => e.ManagementServerComponentId, "IX_ManagementServerComponentId");

        // The limit of 128 matches ClusterManagementServer.ComponentId, the column this one
        // references.
        builder.Property(e => e.ManagementServerComponentId).HasMaxLength(128);

        builder.Property(e => e.ConnectedPaComponentId).HasMaxLength(128);

        builder.HasOne(d => d.ManagementServerComponent)
            .WithMany()
            .HasForeignKey(d => d.ManagementServerComponentId)
            .HasConstraintName("FK_dbo.ClusterManagementServerConnectedPas_dbo.ClusterManagementServers_ManagementServerComponentId");
    }
}
