/*
 * Maps rows pairing a security role with a security group onto the SecurityRoleGroups table, with
 * a surrogate Id key, one index per foreign key and named constraints to both parent tables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleGroupConfig : IEntityTypeConfiguration<SecurityRoleGroup>
    {
        public void Configure(EntityTypeBuilder<SecurityRoleGroup> builder)
        {
            builder.ToTable("SecurityRoleGroups");

            // The key is the surrogate Id and no unique index covers the role/group pair, so
            // nothing in this mapping keeps the same pairing from appearing twice.
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoleGroups");

            builder.HasIndex(e => e.SecurityGroupId, "IX_SecurityGroupId");
            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");

            // An empty WithMany() gives the parent no collection of these rows, so they are
            // reached from this side or by querying the foreign key.
            builder.HasOne(d => d.SecurityGroup)
                .WithMany()
                .HasForeignKey(d => d.SecurityGroupId)
                .HasConstraintName("FK_dbo.SecurityRoleGroups_dbo.SecurityGroups_SecurityGroupId");

            builder.HasOne(d => d.SecurityRole)
                .WithMany()
                .HasForeignKey(d => d.SecurityRoleId)
                .HasConstraintName("FK_dbo.SecurityRoleGroups_dbo.SecurityRoles_SecurityRoleId");
        }
    }
}
