/*
 * Configures the security role entity: a named primary key, a required name of up to 100
 * characters, and database-side defaults for both timestamps and the fixed-permission value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityRoleConfig : IEntityTypeConfiguration<SecurityRole>
    {
        public void Configure(EntityTypeBuilder<SecurityRole> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityRoles");

            builder.Property(e => e.Name).IsRequired().HasMaxLength(100);
            
            // EF Core leaves a column out of the INSERT when its property holds the CLR default,
            // so the database fills in this minimum-date literal instead.
            builder.Property(e => e.Created)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");
            builder.Property(e => e.LastModified)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");
            
            builder.Property(e => e.FixedPermissions)
                .HasDefaultValueSql("((0))");
        }
    }
}
