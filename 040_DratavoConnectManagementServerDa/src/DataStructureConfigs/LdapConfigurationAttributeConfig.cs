/*
 * Maps LdapConfigurationAttribute for Entity Framework Core as Key and Value rows tied to an LDAP
 * connection id, with a named primary key, a default Section, length limits and an index on the
 * connection id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class LdapConfigurationAttributeConfig : IEntityTypeConfiguration<LdapConfigurationAttribute> {
        public void Configure(EntityTypeBuilder<LdapConfigurationAttribute> builder) {
            // The table name is the class name plus "s", so renaming the class changes the table
            // EF expects.
            builder.ToTable(nameof(LdapConfigurationAttribute) + "s");

            builder
                .HasKey(e => e.Id)
                .HasName("PK_dbo.LdapConfigurationAttributes");

            builder.Property(e => e.Section)
                .HasDefaultValue(LdapAttributeSection.CustomAttributes);

            builder.Property(e => e.Key)
                .IsRequired()
                .HasMaxLength(500);

            builder.Property(e => e.Value)
                .HasMaxLength(1000);

            // The index name is also built from the class name, while the index itself covers
            // LdapConnectionId.
            builder.HasIndex(e => e.LdapConnectionId, $"IX_{nameof(LdapConfigurationAttribute)}s_LdapConnection" +
                "ConfigurationId");
        }
    }
}
