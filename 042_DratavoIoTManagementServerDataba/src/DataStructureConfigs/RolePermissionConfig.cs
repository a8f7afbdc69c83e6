/*
 * Maps the RolePermission entity for Entity Framework Core. It sets a named primary key, named
 * indexes on PermissionType and RoleId, and two foreign keys tying each row to one Permission and
 * one Role. Because HasName and HasConstraintName are used, the database objects get exactly these
 * dbo-prefixed names rather than EF Core's generated ones.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class RolePermissionConfig : IEntityTypeConfiguration<RolePermission>
    {
        public void Configure(EntityTypeBuilder<RolePermission> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.RolePermissions");

            builder.Property(e => e.PermissionType)
                .HasColumnName("PermissionType");

            builder.HasIndex(e => e.PermissionType, "IX_PermissionType");

            builder.HasIndex(e => e.RoleId, "IX_RoleId");

            // WithMany() without an argument gives Permission no collection back to its role
            // permissions, so the link can only be followed from the RolePermission side.
            builder.HasOne(d => d.Permission)
                .WithMany()
                .HasForeignKey(d => d.PermissionType)
                .HasConstraintName("FK_dbo.RolePermissions_dbo.Permissions_PermissionType");

            builder.HasOne(d => d.Role)
                .WithMany()
                .HasForeignKey(d => d.RoleId)
                .HasConstraintName("FK_dbo.RolePermissions_dbo.SecurityRoles_RoleId");
        }
    }
}
