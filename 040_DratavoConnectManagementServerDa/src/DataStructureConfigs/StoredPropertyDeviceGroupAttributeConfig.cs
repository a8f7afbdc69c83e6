/*
 * Gives a stored property at most one device-group attribute, holding its default and
 * ambiguity-resolution values, and deletes the attribute with its property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class StoredPropertyDeviceGroupAttributeConfig : IEntityTypeConfiguration<StoredPropertyDeviceGroupAttribute>
{
    public void Configure(EntityTypeBuilder<StoredPropertyDeviceGroupAttribute> builder)
    {
        builder.HasKey(attribute => attribute.Id);

        // Id is filled in by the database on insert, and no constraint name is given, so the key
        // name follows convention.
        builder.Property(attribute => attribute.Id).ValueGeneratedOnAdd().IsRequired(true);
        builder.Property(attribute => attribute.StoredPropertyId).IsRequired(true);
        // The unique index on StoredPropertyId is what keeps the relationship one-to-one: a second
        // attribute for the same property fails on insert.
        builder.HasIndex(attribute => attribute.StoredPropertyId).IsUnique();

        // HasOne<StoredProperty>() names no navigation on the attribute, so the property is
        // reached only through StoredProperty.StoredPropertyDeviceGroupAttribute.
        builder.HasOne<StoredProperty>().WithOne(x => x.StoredPropertyDeviceGroupAttribute).HasForeignKey<StoredPropertyDeviceGroupAttribute>(attribute => attribute.StoredPropertyId).OnDelete(DeleteBehavior.Cascade);

        builder.Property(attribute => attribute.DefaultValue).HasColumnType("nvarchar(max)");
        builder.Property(attribute => attribute.AmbiguityResolutionValue).HasColumnType("nvarchar(max)");
    }
}
