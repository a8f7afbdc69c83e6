using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    /// <summary>
    /// Like RolePermissions, the permission is joined by PermissionType (the key of Permissions).
    /// </summary>
    public class ApiClientPermissionConfig : IEntityTypeConfiguration<ApiClientPermission>
    {
        public void Configure(EntityTypeBuilder<ApiClientPermission> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ApiClientPermissions");

            // PermissionType is the foreign key, so each row must name an existing permission.
            builder.HasOne(e => e.Permission)
                .WithMany()
                .HasForeignKey(e => e.PermissionType);

            // Deleting an API client also deletes its permission rows.
            builder.HasOne(e => e.ApiClient)
                .WithMany()
                .HasForeignKey(e => e.ApiClientId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
