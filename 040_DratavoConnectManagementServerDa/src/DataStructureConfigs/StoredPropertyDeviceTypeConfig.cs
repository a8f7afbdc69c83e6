/*
 * Links stored properties to device types through rows with their own Id key, and deletes a link
 * row when either side is removed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class StoredPropertyDeviceTypeConfig : IEntityTypeConfiguration<StoredPropertyDeviceType>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceType> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.StoredPropertyDeviceTypes");

        // The foreign key is given as a property name string through nameof, and the inverse
        // collection StoredPropertyDeviceTypes lets a stored property list its device types;
        // Cascade deletes those rows with the property.
        builder.HasOne(x => x.StoredProperty)
                .WithMany(x => x.StoredPropertyDeviceTypes)
                .HasForeignKey(nameof(StoredPropertyDeviceType.StoredPropertyId))
                .OnDelete(DeleteBehavior.Cascade)
                .HasConstraintName("FK_dbo.StoredPropertyDeviceType_dbo.StoredProperties_StoredPropertyId");

        // WithMany() is empty, so DeviceType has no collection of these rows; deleting a device
        // type cascades to every link row that refers to it.
        builder.HasOne(x => x.DeviceType)
                .WithMany()
                .HasForeignKey(nameof(StoredPropertyDeviceType.DeviceTypeId))
                .OnDelete(DeleteBehavior.Cascade)
                .HasConstraintName("FK_dbo.StoredPropertyDeviceType_dbo.DeviceTypes_DeviceTypeId");
    }
}
