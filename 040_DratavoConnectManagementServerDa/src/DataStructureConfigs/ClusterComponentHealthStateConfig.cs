/*
 * Maps cluster component health states into the ClusterComponentsHealthState table as a
 * self-referencing tree. A state can point to its parent through ParentComponentStateId, and the
 * parent lists its children in SubComponentStates.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class ClusterComponentHealthStateConfig : IEntityTypeConfiguration<ClusterComponentHealthState>
{
    public void Configure(EntityTypeBuilder<ClusterComponentHealthState> builder)
    {
        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.ClusterComponentsHealthState");

        builder.ToTable("ClusterComponentsHealthState");

        // Indexes the parent key so that loading a state's children does not scan the whole table.
        builder.HasIndex(e => e.ParentComponentStateId, "IX_ParentComponentStateId");

        builder.HasOne(d => d.ParentComponentState)
            .WithMany(x => x.SubComponentStates)
            .HasForeignKey(d => d.ParentComponentStateId)
            .HasConstraintName("FK_dbo.ClusterComponentsHealthState_dbo.ClusterComponentsHealthState_ParentComponentStateId");
    }
}
