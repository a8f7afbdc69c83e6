/*
 * Stores one value per device-group attribute and device group, with creation and update
 * timestamps, and removes the values when either parent is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class StoredPropertyDeviceGroupValuesConfig : IEntityTypeConfiguration<StoredPropertyDeviceGroupValue>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceGroupValue> builder)
    {
        // With this composite key, a second value for the same attribute and device group fails;
        // an existing row has to be updated instead.
        builder.HasKey(spdgv => new
        {
            spdgv.StoredPropertyDeviceGroupAttributeId,
            spdgv.DeviceGroupId
        });

        builder.Property(spdgv => spdgv.Value).HasColumnType("nvarchar(max)").IsRequired();
        // GETUTCDATE() fills these columns only when a row is inserted without a value; a database
        // default does not change Updated on later saves.
        builder.Property(spdgv => spdgv.Created).IsRequired().HasDefaultValueSql("GETUTCDATE()");
        builder.Property(spdgv => spdgv.Updated).IsRequired().HasDefaultValueSql("GETUTCDATE()");

        // Cascades chain: deleting a stored property removes its attribute, which in turn removes
        // that attribute's values for every device group.
        builder.HasOne<StoredPropertyDeviceGroupAttribute>().WithMany().HasForeignKey(spdgv => spdgv.StoredPropertyDeviceGroupAttributeId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a device group removes every value stored for it, whichever attribute the value
        // belongs to.
        builder.HasOne<DeviceGroup>().WithMany().HasForeignKey(spdgv => spdgv.DeviceGroupId).OnDelete(DeleteBehavior.Cascade);
    }
}
