/*
 * Maps security roles with a required name of up to 100 characters and database-side defaults for
 * the timestamps and the permission flags.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleConfig : IEntityTypeConfiguration<SecurityRole>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SecurityRole> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoles");

            builder.Property(e => e.Name).IsRequired().HasMaxLength(100);

            // Rows inserted without a value get the minimum date rather than the current time.
            builder.Property(e => e.Created).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            builder.Property(e => e.LastModified).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            builder.Property(e => e.FixedPermissions).HasDefaultValueSql("((0))");
        }

        #endregion
    }
}
