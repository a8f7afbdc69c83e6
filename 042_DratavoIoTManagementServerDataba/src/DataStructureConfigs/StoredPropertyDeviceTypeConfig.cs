/*
 * Maps the link rows between stored properties and device types, with an explicitly named primary
 * key and two foreign keys with fixed constraint names. Both keys cascade, so deleting either a
 * property or a device type removes every link row that names it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class StoredPropertyDeviceTypeConfig : IEntityTypeConfiguration<StoredPropertyDeviceType>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceType> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.StoredPropertyDeviceTypes");

        // Both parents use WithMany() without a collection, so links are reachable only through
        // this entity's navigations.
        builder.HasOne(x => x.StoredProperty)
           .WithMany()
           .HasForeignKey(nameof(StoredPropertyDeviceType.StoredPropertyId))
           .OnDelete(DeleteBehavior.Cascade)
           .HasConstraintName("FK_dbo.StoredPropertyDeviceType_dbo.StoredProperties_StoredPropertyId");

        builder.HasOne(x => x.DeviceType)
           .WithMany()
           .HasForeignKey(nameof(StoredPropertyDeviceType.DeviceTypeId))
           .OnDelete(DeleteBehavior.Cascade)
           .HasConstraintName("FK_dbo.StoredPropertyDeviceType_dbo.DeviceTypes_DeviceTypeId");

    }
}
