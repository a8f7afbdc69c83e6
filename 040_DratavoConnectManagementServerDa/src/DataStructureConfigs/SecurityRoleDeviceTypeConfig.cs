/*
 * Maps device type entries attached to security roles, each with its own Id key and an indexed
 * foreign key to its role.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleDeviceTypeConfig : IEntityTypeConfiguration<SecurityRoleDeviceType>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SecurityRoleDeviceType> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoleDeviceTypes");

            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

            // Each entry appears in its role's DeviceTypes collection.
            builder.HasOne(d => d.SecurityRole).WithMany(p => p.DeviceTypes).HasForeignKey(d => d.SecurityRoleId).HasConstraintName("FK_dbo.SecurityRoleDeviceTypes_dbo.SecurityRoles_SecurityRoleId");
        }

        #endregion
    }
}
