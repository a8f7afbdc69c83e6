/*
 * Maps direct assignments of security roles to security users, each row with its own Id key, an
 * index per foreign key and named constraints to SecurityRoles and SecurityUsers.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityUserRoleConfig : IEntityTypeConfiguration<SecurityUserRole>
    {
        public void Configure(EntityTypeBuilder<SecurityUserRole> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUserRoles");
            
            // These named indexes serve queries from either side, because the empty WithMany()
            // calls below give neither SecurityUser nor SecurityRole a collection of these rows.
            builder.HasIndex(e => e.SecurityRoleId, "IX_SecurityRoleId");
            builder.HasIndex(e => e.SecurityUserId, "IX_SecurityUserId");

            builder.HasOne(d => d.SecurityRole)
                .WithMany()
                .HasForeignKey(d => d.SecurityRoleId)
                .HasConstraintName("FK_dbo.SecurityUserRoles_dbo.SecurityRoles_SecurityRoleId");

            builder.HasOne(d => d.SecurityUser)
                .WithMany()
                .HasForeignKey(d => d.SecurityUserId)
                .HasConstraintName("FK_dbo.SecurityUserRoles_dbo.SecurityUsers_SecurityUserId");
        }
    }
}
