/*
 * Maps the link rows between security users and security roles, in the same form as the user–group
 * links: an own Id key plus two indexed foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SecurityUserRoleConfig : IEntityTypeConfiguration<SecurityUserRole>
{
    public void Configure(EntityTypeBuilder<SecurityUserRole> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUserRoles");

        builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

        // The indexes are separate and non-unique, so a user and role pair is not held unique by
        // this configuration; each WithMany() leaves the role and user without a collection of
        // these rows.
        builder.HasIndex(e => e.SecurityUserId, "IX_SecurityUserId");

        builder.HasOne(d => d.SecurityRole).WithMany().HasForeignKey(d => d.SecurityRoleId).HasConstraintName("FK_dbo.SecurityUserRoles_dbo.SecurityRoles_SecurityRoleId");

        builder.HasOne(d => d.SecurityUser).WithMany().HasForeignKey(d => d.SecurityUserId).HasConstraintName("FK_dbo.SecurityUserRoles_dbo.SecurityUsers_SecurityUserId");
    }
}
