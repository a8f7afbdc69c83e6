/*
 * Maps cluster management servers, keyed by a ComponentId string of at most 128 characters, with
 * LastActivityTime stored as a SQL Server datetime.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class ClusterManagementServerConfig : IEntityTypeConfiguration<ClusterManagementServer>
{
    public void Configure(EntityTypeBuilder<ClusterManagementServer> builder)
    {
        builder.HasKey(e => e.ComponentId)
            .HasName("PK_dbo.ClusterManagementServers");

        builder.Property(e => e.ComponentId).HasMaxLength(128);

        // datetime keeps only about 3 ms precision, so a value read back can differ slightly from
        // the one written.
        builder.Property(e => e.LastActivityTime).HasColumnType("datetime");
    }
}
