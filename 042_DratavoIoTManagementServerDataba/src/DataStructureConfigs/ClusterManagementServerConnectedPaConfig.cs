/*
 * Maps the link between management servers and connected Pa components for EF Core. There is one
 * row per pair, keyed on both ids, with a foreign key back to the management server.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ClusterManagementServerConnectedPaConfig : IEntityTypeConfiguration<ClusterManagementServerConnectedPa>
    {
        public void Configure(EntityTypeBuilder<ClusterManagementServerConnectedPa> builder)
        {
            // With the composite key, a pair such as (A, B) can be stored only once, while (A, C)
            // is a separate row.
            builder.HasKey(e => new { e.ManagementServerComponentId, e.ConnectedPaComponentId })
                .HasName("PK_dbo.ClusterManagementServerConnectedPas");

            builder.HasIndex(e => e.ManagementServerComponentId, "IX_ManagementServerComponentId");

            builder.Property(e => e.ManagementServerComponentId).HasMaxLength(128);

            builder.Property(e => e.ConnectedPaComponentId).HasMaxLength(128);

            // WithMany() with no lambda means the server entity keeps no collection of its
            // connected Pa rows.
            builder.HasOne(d => d.ManagementServerComponent)
                .WithMany()
                .HasForeignKey(d => d.ManagementServerComponentId)
                .HasConstraintName("FK_dbo.ClusterManagementServerConnectedPas_dbo.ClusterManagementServers_ManagementServerComponentId");
        }
    }
}
