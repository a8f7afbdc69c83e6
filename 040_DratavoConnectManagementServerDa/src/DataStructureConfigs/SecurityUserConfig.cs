/*
 * Maps security users with length limits on their text columns and database defaults for
 * timestamps, lock and login flags, and the failed-attempt count. A user may come from an LDAP
 * connection configuration, and a filtered unique index stops two enabled directory users from
 * sharing an external id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityUserConfig : IEntityTypeConfiguration<SecurityUser>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SecurityUser> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUsers");

            builder.Property(e => e.Email).HasMaxLength(256);

            builder.Property(e => e.FullName).HasMaxLength(256);

            builder.Property(e => e.UserName).IsRequired().HasMaxLength(256);

            builder.Property(e => e.Created).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            builder.Property(e => e.LastModified).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            builder.Property(e => e.IsLockedOut).HasDefaultValueSql("((0))");

            builder.Property(e => e.IsLoggedIn).HasDefaultValueSql("((0))");

            builder.Property(e => e.FailedLoginAttempts).HasDefaultValueSql("((0))");

            builder.Property(e => e.ExternalId).HasMaxLength(256);

            builder.Property(e => e.LdapConnectionConfigurationId).IsRequired(false).HasDefaultValue(null);
            // Deleting an LDAP configuration keeps its users but clears this id on each of them.
            builder.HasOne<LdapConnectionConfiguration>().WithMany().HasForeignKey(p => p.LdapConnectionConfigurationId).IsRequired(false).OnDelete(DeleteBehavior.SetNull);

            builder.Property(e => e.DomainName).HasMaxLength(256).HasDefaultValue(null);

            builder.Property(e => e.LastEffectiveRoleListChange).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            // Uniqueness applies only to enabled rows with both ids set. Disabled users and users
            // with no external id or LDAP configuration can share values, so a disabled duplicate
            // does not block re-importing a user.
            builder.HasIndex(e => new { e.ExternalId, e.LdapConnectionConfigurationId, e.IsEnabled }).HasFilter("ExternalId IS NOT NULL AND LdapConnectionConfigurationId IS NOT NULL AND IsEnabled = 1").IsUnique(true);
        }

        #endregion
    }
}
