/*
 * Maps ProtocolInstance for EF Core. It sets a named key, an indexed foreign key to
 * ProtocolToProtocolAdapter, a fixed column name for the settings JSON, and a SQL default of 0 for
 * IsConnected.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolInstanceConfig : IEntityTypeConfiguration<ProtocolInstance>
    {
        public void Configure(EntityTypeBuilder<ProtocolInstance> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ProtocolInstances");

            builder.HasIndex(e => e.ProtocolToProtocolAdapterId, "IX_ProtocolToProtocolAdapterId");

            builder.Property(e => e.RegisterAPISettingsJson).HasColumnName("RegisterAPISettingsJson");

            // This default applies only to inserts that leave IsConnected out, and it stores 0.
            builder.Property(e => e.IsConnected).HasDefaultValueSql("((0))");

            // Only the instance can navigate to its link row, because the other side has no
            // collection.
            builder.HasOne(d => d.ProtocolToProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolToProtocolAdapterId)
                .HasConstraintName("FK_dbo.ProtocolInstances_dbo.ProtocolToProtocolAdapters_ProtocolToProtocolAdapterId");
        }
    }
}
