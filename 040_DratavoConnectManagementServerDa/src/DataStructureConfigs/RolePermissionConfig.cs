namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.Permissions;


    /// <summary>Represents the entity configuration for <see cref="RolePermission"/>.</summary>
    public class RolePermissionConfig : IEntityTypeConfiguration<RolePermission>
    {
        /// <summary>Configures the entity type for <see cref="RolePermission"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="RolePermission"/>.</param>
        public void Configure(EntityTypeBuilder<RolePermission> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.RolePermissions");

            // The name is fixed so that the foreign key and index below bind to the existing
            // PermissionType column.
            builder.Property(e => e.PermissionType)
                .HasColumnName("PermissionType");

            builder.HasIndex(e => e.PermissionType, "IX_PermissionType");

            builder.HasIndex(e => e.RoleId, "IX_RoleId");

            // Permissions are joined by PermissionType rather than by a surrogate id. With no
            // OnDelete, the delete rule depends on whether PermissionType is nullable.
            builder.HasOne(d => d.Permission)
                .WithMany()
                .HasForeignKey(d => d.PermissionType)
                .HasConstraintName("FK_dbo.RolePermissions_dbo.Permissions_PermissionType");

            // A role link whose RoleId has no SecurityRoles row is rejected by this constraint.
            builder.HasOne(d => d.Role)
                .WithMany()
                .HasForeignKey(d => d.RoleId)
                .HasConstraintName("FK_dbo.RolePermissions_dbo.SecurityRoles_RoleId");
        }
    }
}
