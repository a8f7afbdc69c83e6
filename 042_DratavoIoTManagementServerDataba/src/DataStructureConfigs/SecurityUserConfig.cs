/*
 * Configures the security user entity: column lengths, database defaults for timestamps, flags and
 * the failed-login counter, and an optional LDAP configuration link that has only a foreign key
 * and no navigation property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityUserConfig : IEntityTypeConfiguration<SecurityUser>
    {
        public void Configure(EntityTypeBuilder<SecurityUser> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUsers");
            builder.Property(e => e.Email).HasMaxLength(256);
            builder.Property(e => e.FullName).HasMaxLength(256);
            builder.Property(e => e.UserName).IsRequired().HasMaxLength(256);
            builder.Property(e => e.Created)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");
            builder.Property(e => e.LastModified)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");
            builder.Property(e => e.IsLockedOut)
                .HasDefaultValueSql("((0))");
            builder.Property(e => e.IsLoggedIn)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.FailedLoginAttempts)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.ExternalId)
                .HasMaxLength(256);

            // HasDefaultValue(null) with IsRequired(false) keeps the column nullable, so a user
            // can exist without any LDAP configuration.
            builder.Property(e => e.LdapConnectionConfigurationId)
                .HasDefaultValue(null)
                .IsRequired(false);

            builder.Property(e => e.DomainName)
                .HasMaxLength(256)
                .HasDefaultValue(null);

            builder.Property(e => e.LastEffectiveRoleListChange)
                .HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            // SetNull means deleting an LDAP connection configuration clears this foreign key on
            // its users rather than deleting them.
            builder.HasOne<LdapConnectionConfiguration>().WithMany().HasForeignKey(p => p.LdapConnectionConfigurationId)
                .OnDelete(DeleteBehavior.SetNull).IsRequired(false);

            // Uniqueness holds only for enabled users that have both an ExternalId and an LDAP
            // configuration. For example, two enabled users with ExternalId "abc" under
            // configuration 5 conflict, but a disabled duplicate or a null ExternalId does not.
            builder.HasIndex(e => new { e.ExternalId, e.LdapConnectionConfigurationId, e.IsEnabled })
                .IsUnique()
                .HasFilter("ExternalId IS NOT NULL AND LdapConnectionConfigurationId IS NOT NULL AND IsEnabled = 1");
        }
    }
}
