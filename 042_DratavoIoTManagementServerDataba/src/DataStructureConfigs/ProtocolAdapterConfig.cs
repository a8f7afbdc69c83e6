/*
 * Configures how EF Core stores ProtocolAdapter rows. It sets a named key, indexes the cluster
 * link, and gives enum defaults to the component type, cluster role and cluster state. A
 * self-reference lets one adapter point to another as its ClusterProtocolAdapter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolAdapterConfig : IEntityTypeConfiguration<ProtocolAdapter>
    {
        public void Configure(EntityTypeBuilder<ProtocolAdapter> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ProtocolAdapters2");

            builder.HasIndex(e => e.ClusterProtocolAdapterId, "IX_ClusterProtocolAdapterId");

            // With HasDefaultValue, an insert whose value equals the CLR default leaves the column
            // out, and the database default is written instead.
            builder.Property(e => e.ComponentType).HasDefaultValue(ComponentType.Undefined);

            builder.Property(e => e.ClusterRole).HasDefaultValue(ProtocolAdapterClusterRole.None);

            builder.Property(e => e.ClusterState).HasDefaultValue(ProtocolAdapterClusterState.NotRunning);

            builder.Property(e => e.Version).HasMaxLength(32);

            // Both ends are ProtocolAdapter, so this foreign key refers back to the same table.
            builder.HasOne(d => d.ClusterProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ClusterProtocolAdapterId)
                .HasConstraintName("FK_dbo.ProtocolAdapters_dbo.ProtocolAdapters_ClusterProtocolAdapterId");
        }
    }
}
