/*
 * Maps SecurityGroup to the SecurityGroups table and requires Name. It limits ExternalId and
 * DomainName to 256 characters and can optionally tie a group to an LDAP connection configuration,
 * with a unique index over the external id and that link.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SecurityGroupConfig : IEntityTypeConfiguration<SecurityGroup>
    {
        public void Configure(EntityTypeBuilder<SecurityGroup> builder)
        {
            builder.ToTable("SecurityGroups");
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.SecurityGroups");

            builder.Property(e => e.Name).IsRequired();

            builder.Property(e => e.ExternalId).HasMaxLength(256);

            // HasDefaultValue(null) together with IsRequired(false) stores groups that have no
            // directory link with a NULL configuration id.
            builder.Property(e => e.LdapConnectionConfigurationId).IsRequired(false).HasDefaultValue(null);

            builder.Property(e => e.DomainName).HasMaxLength(256).HasDefaultValue(null);

            // The relationship has no navigation on either side and is optional. Restrict blocks
            // deleting an LDAP configuration that groups still reference, rather than cascading
            // the delete or clearing the key.
            builder.HasOne<DataStructures.Settings.Directories.LdapConnectionConfiguration>()
            .WithMany()
            .HasForeignKey(p => p.LdapConnectionConfigurationId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);

            // The unique index scopes ExternalId to a configuration. The same ExternalId may
            // appear under two different configurations, but not twice under the same one.
            builder.HasIndex(e => new {e.ExternalId,e.LdapConnectionConfigurationId}).IsUnique();
        }
    }
}
