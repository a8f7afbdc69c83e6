/*
 * Configures the protocol instance entity with a named key, an explicitly named index on its
 * foreign key, a fixed column name for the register API settings and a SQL default of 0 for
 * IsConnected.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolInstanceConfig : IEntityTypeConfiguration<ProtocolInstance>
    {
        #region IEntityTypeConfiguration<ProtocolInstance> Members

        public void Configure(EntityTypeBuilder<ProtocolInstance> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProtocolInstances");
            builder.HasIndex(e => e.ProtocolToProtocolAdapterId, "IX_ProtocolToProtocolAdapterId");
            builder.Property(e => e.RegisterAPISettingsJson).HasColumnName("RegisterAPISettingsJson");
            builder.Property(e => e.IsConnected).HasDefaultValueSql("((0))");

            // Each instance refers to one protocol-to-adapter row. Calling WithMany with no
            // argument means that row exposes no collection of instances.
            builder.HasOne(d => d.ProtocolToProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolToProtocolAdapterId)
                .HasConstraintName("FK_dbo.ProtocolInstances_dbo.ProtocolToProtocolAdapters_ProtocolToProtocolAdapterId");
        }

        #endregion
    }
}
