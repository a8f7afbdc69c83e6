/*
 * Maps the SecurityRoleGroups table, which links security groups to security roles. Each row has
 * its own Id key, so the same pair is not kept unique here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleGroupConfig : IEntityTypeConfiguration<SecurityRoleGroup>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SecurityRoleGroup> builder)
        {
            builder.ToTable("SecurityRoleGroups");

            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoleGroups");

            builder.HasIndex(e => e.SecurityGroupId, "IX_SecurityGroupId");

            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

            // Neither a group nor a role exposes a collection of these rows, so links must be
            // queried from this table.
            builder.HasOne(d => d.SecurityGroup).WithMany().HasForeignKey(d => d.SecurityGroupId).HasConstraintName("FK_dbo.SecurityRoleGroups_dbo.SecurityGroups_SecurityGroupId");

            builder.HasOne(d => d.SecurityRole).WithMany().HasForeignKey(d => d.SecurityRoleId).HasConstraintName("FK_dbo.SecurityRoleGroups_dbo.SecurityRoles_SecurityRoleId");
        }

        #endregion
    }
}
