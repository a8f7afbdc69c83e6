/*
 * Configures role-to-device-type entries: each has its own Id key and an indexed foreign key to
 * its role, and those rows fill the role's DeviceTypes collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleDeviceTypeConfig : IEntityTypeConfiguration<SecurityRoleDeviceType>
    {
        public void Configure(EntityTypeBuilder<SecurityRoleDeviceType> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoleDeviceTypes");

            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

            // The explicit constraint name replaces the foreign-key name EF Core would otherwise
            // generate by convention.
            builder.HasOne(d => d.SecurityRole)
                .WithMany(p => p.DeviceTypes)
                .HasForeignKey(d => d.SecurityRoleId)
                .HasConstraintName("FK_dbo.SecurityRoleDeviceTypes_dbo.SecurityRoles_SecurityRoleId");
        }
    }
}
