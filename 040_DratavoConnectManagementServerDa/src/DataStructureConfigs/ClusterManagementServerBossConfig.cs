/*
 * Maps the ClusterManagementServerBoss table, which is keyed by ComponentType so that each
 * component type has at most one row. Each row records a ComponentId and an ActiveUntil time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class ClusterManagementServerBossConfig : IEntityTypeConfiguration<ClusterManagementServerBoss>
{
    public void Configure(EntityTypeBuilder<ClusterManagementServerBoss> builder)
    {
        builder.HasKey(e => e.ComponentType)
            .HasName("PK_dbo.ClusterManagementServerBoss");

        builder.ToTable("ClusterManagementServerBoss");

        // The key is never generated by the database, so callers must set ComponentType before
        // inserting a row.
        builder.Property(e => e.ComponentType).ValueGeneratedNever();

        builder.Property(e => e.ActiveUntil).HasColumnType("datetime");

        builder.Property(e => e.ComponentId).HasMaxLength(128);
    }
}
