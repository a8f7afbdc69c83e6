/*
 * Maps ProtocolToProtocolAdapter, the row that pairs a protocol definition with a protocol
 * adapter. Both keys are indexed, and ProtocolInstance rows refer to it by foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolToProtocolAdapterConfig : IEntityTypeConfiguration<ProtocolToProtocolAdapter>
    {
        public void Configure(EntityTypeBuilder<ProtocolToProtocolAdapter> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ProtocolToProtocolAdapters");

            builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

            builder.HasIndex(e => e.ProtocolId, "IX_ProtocolId");

            builder.HasOne(d => d.ProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolAdapterId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolAdapters_ProtocolAdapterId");

            builder.HasOne(d => d.Protocol)
                .WithMany()
                .HasForeignKey(d => d.ProtocolId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolDefinitions_ProtocolId");
        }
    }
}
