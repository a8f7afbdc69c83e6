/*
 * Maps the link entity joining a protocol definition to a protocol adapter onto its table, fixing
 * the names of its key, indexes and foreign-key constraints. Each link row points at one adapter
 * and one protocol, and neither of them has a collection of links back.
 */
namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;


    /// <summary>Represents the entity configuration for <see cref="ProtocolToProtocolAdapter"/>.</summary>
    public class ProtocolToProtocolAdapterConfig : IEntityTypeConfiguration<ProtocolToProtocolAdapter>
    {
        /// <summary>Configures the entity type for <see cref="ProtocolToProtocolAdapter"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="ProtocolToProtocolAdapter"/>.</param>
        public void Configure(EntityTypeBuilder<ProtocolToProtocolAdapter> builder)
        {
            // The dbo-prefixed names are written into the schema as given, so the constraint names
            // in the database are these names rather than ones EF Core generates.
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProtocolToProtocolAdapters");

            builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

            builder.HasIndex(e => e.ProtocolId, "IX_ProtocolId");

            // With ClientSetNull, the database constraint gets no cascade, so deleting an adapter
            // or protocol that still has untracked link rows is refused by the database. Link rows
            // the context is tracking get their foreign key set to null instead.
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
