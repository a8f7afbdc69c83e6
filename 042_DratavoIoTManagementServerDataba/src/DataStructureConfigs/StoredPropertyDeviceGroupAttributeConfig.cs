/*
 * Maps the attribute that lets one StoredProperty carry per-device-group values. It has a
 * generated key, a required StoredPropertyId and two unbounded text columns. The link to its
 * property is one-to-one and is deleted along with that property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class StoredPropertyDeviceGroupAttributeConfig : IEntityTypeConfiguration<StoredPropertyDeviceGroupAttribute>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceGroupAttribute> builder)
    {
        builder.HasKey(attribute => attribute.Id);
        builder.Property(attribute => attribute.Id).ValueGeneratedOnAdd().IsRequired();
        builder.Property(attribute => attribute.StoredPropertyId).IsRequired();

        // This unique index is what keeps the relationship one-to-one in the database; without it
        // several attribute rows could reference the same property.
        builder.HasIndex(attribute => attribute.StoredPropertyId).IsUnique();

        builder.HasOne<StoredProperty>()
                .WithOne()
                .HasForeignKey<StoredPropertyDeviceGroupAttribute>(attribute => attribute.StoredPropertyId)
                .OnDelete(DeleteBehavior.Cascade);

        builder.Property(attribute => attribute.DefaultValue)
            .HasColumnType("nvarchar(max)");

        builder.Property(attribute => attribute.AmbiguityResolutionValue)
            .HasColumnType("nvarchar(max)");

    }
}
