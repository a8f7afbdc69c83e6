/*
 * Maps component health states for EF Core as a tree held in one table. Each row points through
 * ParentComponentStateId to a parent state, and the parent lists its children as
 * SubComponentStates.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ClusterComponentHealthStateConfig : IEntityTypeConfiguration<ClusterComponentHealthState>
    {
        public void Configure(EntityTypeBuilder<ClusterComponentHealthState> builder)
        {
            builder.HasKey(e => e.Id)
               .HasName("PK_dbo.ClusterComponentsHealthState");

            // The table name is set explicitly, so renaming the entity or its DbSet leaves it
            // unchanged.
            builder.ToTable("ClusterComponentsHealthState");

            // This index serves lookups of all child states under one parent.
            builder.HasIndex(e => e.ParentComponentStateId, "IX_ParentComponentStateId");

            builder.HasOne(d => d.ParentComponentState)
                .WithMany(p => p.SubComponentStates)
                .HasForeignKey(d => d.ParentComponentStateId)
                .HasConstraintName("FK_dbo.ClusterComponentsHealthState_dbo.ClusterComponentsHealthState_ParentComponentStateId");
        }
    }
}
