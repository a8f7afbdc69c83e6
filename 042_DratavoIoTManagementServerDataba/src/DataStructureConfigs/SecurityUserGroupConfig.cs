/*
 * Maps the rows that place a security user in a security group, with a surrogate Id key, an index
 * on each foreign key and explicitly named constraints to the SecurityGroups and SecurityUsers
 * tables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityUserGroupConfig : IEntityTypeConfiguration<SecurityUserGroup>
    {
        public void Configure(EntityTypeBuilder<SecurityUserGroup> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUserGroups");
            
            builder.HasIndex(e => e.SecurityGroupId, "IX_SecurityGroupId");
            builder.HasIndex(e => e.SecurityUserId, "IX_SecurityUserId");

            // Neither parent gets a collection navigation from the empty WithMany(), so a user's
            // group memberships are found by querying on SecurityUserId.
            builder.HasOne(d => d.SecurityGroup)
                .WithMany()
                .HasForeignKey(d => d.SecurityGroupId)
                .HasConstraintName("FK_dbo.SecurityUserGroups_dbo.SecurityGroups_SecurityGroupId");

            builder.HasOne(d => d.SecurityUser)
                .WithMany()
                .HasForeignKey(d => d.SecurityUserId)
                .HasConstraintName("FK_dbo.SecurityUserGroups_dbo.SecurityUsers_SecurityUserId");
        }
    }
}
