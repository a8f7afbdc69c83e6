/*
 * Maps the join rows that link protocol definitions to device types, with explicit table, key,
 * index and constraint names. Both foreign keys use ClientSetNull delete behavior.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolToDeviceTypeConfig : IEntityTypeConfiguration<ProtocolToDeviceType>
    {
        #region IEntityTypeConfiguration<ProtocolToDeviceType> Members

        public void Configure(EntityTypeBuilder<ProtocolToDeviceType> builder)
        {
            builder.ToTable("ProtocolToDeviceTypes");
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProtocolToDeviceTypes");
            builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");
            builder.HasIndex(e => e.ProtocolId, "IX_ProtocolId");

            // The generic HasOne with no lambda declares the relationship without a navigation
            // property, so only DeviceTypeId appears on the entity.
            builder.HasOne<DeviceType>()
                .WithMany()
                .HasForeignKey(d => d.DeviceTypeId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToDeviceTypes_dbo.DeviceTypes_DeviceTypeId");

            // Under ClientSetNull, deleting a tracked protocol definition makes EF Core null
            // ProtocolId on tracked rows in memory. The database constraint takes no action on its
            // own.
            builder.HasOne(d => d.Protocol)
                .WithMany()
                .HasForeignKey(d => d.ProtocolId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToDeviceTypes_dbo.ProtocolDefinitions_ProtocolId");
        }

        #endregion
    }
}
