/*
 * Maps the value of one stored-property attribute for one device group. The composite key
 * (attribute, group) allows at most one value per pair. Both parents cascade, so deleting an
 * attribute or a group removes its values. Created and Updated fall back to the SQL Server UTC
 * clock when an insert leaves them unset.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class StoredPropertyDeviceGroupValuesConfig : IEntityTypeConfiguration<StoredPropertyDeviceGroupValue>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceGroupValue> builder)
    {
        builder.HasKey(spdgv => new
            { spdgv.StoredPropertyDeviceGroupAttributeId, spdgv.DeviceGroupId });

        builder.Property(spdgv => spdgv.Value)
            .IsRequired()
            .HasColumnType("nvarchar(max)");

        builder.Property(spdgv => spdgv.Created)
            .IsRequired()
            .HasDefaultValueSql("GETUTCDATE()");

        // HasDefaultValueSql fills the column only on insert, so a later update writes whatever
        // Updated value the entity carries.
        builder.Property(spdgv => spdgv.Updated)
            .IsRequired()
            .HasDefaultValueSql("GETUTCDATE()");

        builder.HasOne<StoredPropertyDeviceGroupAttribute>()
                .WithMany()
                .HasForeignKey(spdgv => spdgv.StoredPropertyDeviceGroupAttributeId)
                .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<DeviceGroup>()
                .WithMany()
                .HasForeignKey(spdgv => spdgv.DeviceGroupId)
                .OnDelete(DeleteBehavior.Cascade);
    }
}
