/*
 * Maps LdapConfigurationAttribute, a key/value row belonging to an LDAP connection, to the
 * LdapConfigurationAttributes table. The foreign key that links it to the connection is configured
 * from the connection side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class LdapConfigurationAttributeConfig : IEntityTypeConfiguration<LdapConfigurationAttribute>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<LdapConfigurationAttribute> builder)
    {
        builder.ToTable("LdapConfigurationAttributes");

        builder.HasKey(e => e.Id).HasName("PK_dbo.LdapConfigurationAttributes");

        // EF omits this column from an insert while the property holds its CLR default, so the
        // database supplies Undefined.
        builder.Property(e => e.Section).HasDefaultValue(LdapAttributeSection.Undefined);

        // Key is mandatory up to 500 characters; Value may be null and holds up to 1000.
        builder.Property(e => e.Key).IsRequired().HasMaxLength(500);
        builder.Property(e => e.Value).HasMaxLength(1000);

        builder.HasIndex(e => e.LdapConnectionId, "IX_LdapConfigurationAttributes_LdapConnectionConfigurationId");
    }
}
