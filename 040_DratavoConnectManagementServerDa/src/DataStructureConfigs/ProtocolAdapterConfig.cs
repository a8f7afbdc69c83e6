/*
 * Configures the protocol adapter entity: a named key, an index and a self-referencing link
 * through ClusterProtocolAdapterId to another adapter row, enum defaults for component type,
 * cluster role, cluster state and purpose, and a 32-character version limit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolAdapterConfig : IEntityTypeConfiguration<ProtocolAdapter>
    {
        #region IEntityTypeConfiguration<ProtocolAdapter> Members

        public void Configure(EntityTypeBuilder<ProtocolAdapter> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProtocolAdapters2");
            builder.HasIndex(e => e.ClusterProtocolAdapterId, "IX_ClusterProtocolAdapterId");
            // EF Core leaves these enum columns out of an insert when they hold their CLR default,
            // so the database default applies.
            builder.Property(e => e.ComponentType).HasDefaultValue(ComponentType.ProtocolAdapter);
            builder.Property(e => e.ClusterRole).HasDefaultValue(ProtocolAdapterClusterRole.None);
            builder.Property(e => e.ClusterState).HasDefaultValue(ProtocolAdapterClusterState.Running);
            builder.Property(e => e.Version).HasMaxLength(32);

            // The foreign key points back into the same table, so one adapter can reference
            // another adapter. No inverse collection is exposed.
            builder.HasOne(d => d.ClusterProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ClusterProtocolAdapterId)
                .HasConstraintName("FK_dbo.ProtocolAdapters_dbo.ProtocolAdapters_ClusterProtocolAdapterId");

            builder.Property(e => e.Purpose).HasDefaultValue(ProtocolAdapterPurpose.DeviceCommunication);
        }

        #endregion
    }
}
