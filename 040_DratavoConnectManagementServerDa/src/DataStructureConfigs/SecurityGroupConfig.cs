/*
 * Maps security groups to the SecurityGroups table. A group may be linked to an LDAP connection
 * configuration, and its ExternalId and DomainName are bounded to 256 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityGroupConfig : IEntityTypeConfiguration<SecurityGroup>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SecurityGroup> builder)
        {
            builder.ToTable("SecurityGroups");

            builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityGroups");

            builder.Property(e => e.Name).IsRequired();

            builder.Property(e => e.ExternalId).HasMaxLength(256);

            builder.Property(e => e.LdapConnectionConfigurationId).IsRequired(false).HasDefaultValue(null);
            // The relationship is optional, and deleting an LDAP configuration clears this id on
            // its groups rather than deleting them.
            builder.HasOne<LdapConnectionConfiguration>().WithMany().HasForeignKey(p => p.LdapConnectionConfigurationId).IsRequired(false).OnDelete(DeleteBehavior.SetNull);

            builder.Property(e => e.DomainName).HasMaxLength(256).HasDefaultValue(null);

            // An external id may appear only once for each LDAP connection configuration.
            builder.HasIndex(e => new { e.ExternalId, e.LdapConnectionConfigurationId }).IsUnique(true);
        }

        #endregion
    }
}
