/*
 * Maps the link between security roles and device groups with a composite key, named indexes on
 * both ids and two foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleDeviceGroupConfig : IEntityTypeConfiguration<SecurityRoleDeviceGroup>
    {
        public void Configure(EntityTypeBuilder<SecurityRoleDeviceGroup> builder)
        {
            // The key and indexes name properties by string, so renaming SecurityRoleId or
            // DeviceGroupId requires updating these strings as well.
            builder
                .HasKey(
                    new[]
                    {
                        "SecurityRoleId",
                        "DeviceGroupId"
                    })
                .HasName("PK_dbo.SecurityRoleDeviceGroups");

            builder.ToTable("SecurityRoleDeviceGroups");

            builder.HasIndex(
                new[]
                {
                    "DeviceGroupId"
                },
                "IX_DeviceGroupId");

            builder.HasIndex(
                new[]
                {
                    "SecurityRoleId"
                },
                "IX_SecurityRoleId");

            // Only the role side has a collection, DeviceGroups. No constraint names are given, so
            // Entity Framework Core generates the foreign key names.
            builder.HasOne(x => x.SecurityRole)
                .WithMany(x => x.DeviceGroups)
                .HasForeignKey(x => x.SecurityRoleId);

            builder.HasOne(x => x.DeviceGroup)
                .WithMany()
                .HasForeignKey(x => x.DeviceGroupId);
        }
    }
}
