/*
 * Maps the join rows that link security roles to device groups onto the SecurityRoleDeviceGroups
 * table. The key is the pair of ids, so each role and group combination can exist only once. Each
 * foreign key gets its own index, and only the role side exposes a collection, DeviceGroups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleDeviceGroupConfig : IEntityTypeConfiguration<SecurityRoleDeviceGroup>
    {
        public void Configure(EntityTypeBuilder<SecurityRoleDeviceGroup> builder)
        {
            // The composite key is built from property names with SecurityRoleId first, and
            // inserting a role/group pair that already exists fails.
            builder.HasKey(new[] { nameof(SecurityRoleDeviceGroup.SecurityRoleId), nameof(SecurityRoleDeviceGroup.DeviceGroupId) }).HasName("PK_dbo.SecurityRoleDeviceGroups");
            builder.ToTable("SecurityRoleDeviceGroups");

            builder.HasIndex(e => e.DeviceGroupId, "IX_DeviceGroupId");
            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

            builder.HasOne(x => x.SecurityRole)
                .WithMany(x => x.DeviceGroups)
                .HasForeignKey(x => x.SecurityRoleId);

            builder.HasOne<DeviceGroup>(x => x.DeviceGroup).WithMany()
                .HasForeignKey(x => x.DeviceGroupId);

        }
    }
}
