/*
 * Maps the link rows between security users and security groups. Each row has its own Id key and
 * two foreign keys, so a user joins several groups by having several rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SecurityUserGroupConfig : IEntityTypeConfiguration<SecurityUserGroup>
{
    public void Configure(EntityTypeBuilder<SecurityUserGroup> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUserGroups");

        builder.HasIndex(e => e.SecurityGroupId, "IX_SecurityGroupId");

        // Both indexes are non-unique and on single columns, so this configuration does not stop
        // the same user and group pair from appearing twice. IX_SecurityUserId also names an index
        // on SecurityUserRoles, which works because the two indexes sit on different tables.
        builder.HasIndex(e => e.SecurityUserId, "IX_SecurityUserId");

        builder.HasOne(d => d.SecurityGroup).WithMany().HasForeignKey(d => d.SecurityGroupId).HasConstraintName("FK_dbo.SecurityUserGroups_dbo.SecurityGroups_SecurityGroupId");

        builder.HasOne(d => d.SecurityUser).WithMany().HasForeignKey(d => d.SecurityUserId).HasConstraintName("FK_dbo.SecurityUserGroups_dbo.SecurityUsers_SecurityUserId");
    }
}
