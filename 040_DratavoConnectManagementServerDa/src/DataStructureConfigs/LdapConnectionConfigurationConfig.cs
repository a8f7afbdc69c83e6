/*
 * Maps the LDAP connection entity for Entity Framework Core: table and key names, text length
 * limits, database enum defaults, a cascade-deleted attribute collection, a link to a cloud link
 * agent and a unique server-port pair. EF Core calls Configure while it builds the model, so any
 * edit here changes the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.Common.Directories;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class LdapConnectionConfigurationConfig : IEntityTypeConfiguration<LdapConnectionConfiguration>
    {
        #region IEntityTypeConfiguration<LdapConnectionConfiguration> Members

        public void Configure(EntityTypeBuilder<LdapConnectionConfiguration> builder)
        {
            builder.ToTable("LdapConnectionConfigurations");
            builder.HasKey(e => e.Id).HasName("PK_dbo.LdapConnectionConfigurations");
            builder.Property(e => e.Name).IsRequired().HasMaxLength(100);
            builder.Property(e => e.Server).IsRequired().HasMaxLength(250);
            builder.Property(e => e.UserName).HasMaxLength(100);
            builder.Property(e => e.UserPassword).HasMaxLength(250);
            builder.Property(e => e.RootContainer).HasMaxLength(500);
            // These defaults exist only in the database. EF Core leaves a property out of an
            // insert when it holds the CLR default of its type, and the database default then
            // fills the column.
            builder.Property(e => e.ProviderType).HasDefaultValue(DirectoriesProviderType.ActiveDirectory);
            builder.Property(e => e.DirectoriesAuthenticationType).HasDefaultValue(DirectoriesAuthenticationType.NTLM);
            builder.Property(e => e.DirectoriesEncryptionType).HasDefaultValue(DirectoriesEncryptionType.None);

            builder.HasMany(x => x.LdapConfigurationAttributes)
                .WithOne()
                .HasForeignKey(d => d.LdapConnectionId)
                .OnDelete(DeleteBehavior.Cascade)
                .HasConstraintName("FK_dbo.LdapConfigurationAttributes_dbo.LdapConnectionConfigurations_LdapConnectionConfigurationId");

            builder.HasOne<CloudLinkAgent>(x => x.CloudLinkAgent)
                .WithMany();

            // Two connections may use the same server only on different ports. Saving a duplicate
            // server and port pair fails in the database.
            builder.HasIndex(x => new {x.Server, x.Port})
                .IsUnique();
        }

        #endregion
    }
}
