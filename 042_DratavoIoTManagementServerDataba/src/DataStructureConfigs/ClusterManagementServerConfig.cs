/*
 * Maps cluster management servers for EF Core, keyed on ComponentId with a fixed key-constraint
 * name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ClusterManagementServerConfig : IEntityTypeConfiguration<ClusterManagementServer>
    {
        public void Configure(EntityTypeBuilder<ClusterManagementServer> builder)
        {
            builder.HasKey(e => e.ComponentId)
                .HasName("PK_dbo.ClusterManagementServers");

            // The connected-Pa mapping caps its foreign key column at the same 128, which keeps
            // both sides of the key the same size.
            builder.Property(e => e.ComponentId).HasMaxLength(128);

            // On SQL Server, datetime has about 3 ms precision and no dates before 1753, unlike
            // the datetime2 type EF Core maps to by default.
            builder.Property(e => e.LastActivityTime).HasColumnType("datetime");
        }
    }
}
