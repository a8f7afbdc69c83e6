/*
 * Maps the ProtocolToDeviceTypes link table, which joins device types to protocol definitions
 * through two indexed foreign keys whose deletes the database does not cascade.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolToDeviceTypeConfig : IEntityTypeConfiguration<ProtocolToDeviceType>
    {
        public void Configure(EntityTypeBuilder<ProtocolToDeviceType> builder)
        {
            builder.ToTable("ProtocolToDeviceTypes");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ProtocolToDeviceTypes");

            builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

            builder.HasIndex(e => e.ProtocolId, "IX_ProtocolId");

            // DeviceType is named by type and its key by string because this entity has no
            // DeviceType navigation, while the DeviceTypeId property still backs the index above.
            builder.HasOne(typeof(DeviceType))
                .WithMany()
                .HasForeignKey("DeviceTypeId")
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToDeviceTypes_dbo.DeviceTypes_DeviceTypeId");

            builder.HasOne(d => d.Protocol)
                .WithMany()
                .HasForeignKey(d => d.ProtocolId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.ProtocolToDeviceTypes_dbo.ProtocolDefinitions_ProtocolId");
        }
    }
}
