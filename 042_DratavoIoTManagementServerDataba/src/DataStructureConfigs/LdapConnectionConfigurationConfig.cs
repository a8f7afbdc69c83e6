/*
 * Maps LdapConnectionConfiguration to its table. It sets column lengths and enum defaults, owns
 * its attribute rows through a cascading one-to-many, links to a CloudLinkAgent, and allows only
 * one row per Server and Port pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class LdapConnectionConfigurationConfig : IEntityTypeConfiguration<LdapConnectionConfiguration>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<LdapConnectionConfiguration> builder)
    {
        builder.ToTable("LdapConnectionConfigurations");
        builder.HasKey(e => e.Id).HasName("PK_dbo.LdapConnectionConfigurations");

        // Name and Server are required; the credential and RootContainer columns may be null.
        builder.Property(x => x.Name).IsRequired().HasMaxLength(100);
        builder.Property(x => x.Server).IsRequired().HasMaxLength(250);
        builder.Property(x => x.UserName).HasMaxLength(100);
        builder.Property(x => x.UserPassword).HasMaxLength(250);
        builder.Property(x => x.RootContainer).HasMaxLength(500);

        // These defaults apply when an inserted entity leaves the enum at its CLR default, because
        // EF then omits the column.
        builder.Property(x => x.ProviderType).HasDefaultValue(DirectoriesProviderType.Ldap);
        builder.Property(x => x.DirectoriesAuthenticationType).HasDefaultValue(DirectoriesAuthenticationType.StandardBind);
        builder.Property(x => x.DirectoriesEncryptionType).HasDefaultValue(DirectoriesEncryptionType.None);

        // Cascade delete removes a connection's attribute rows with it. WithOne() is empty because
        // the attribute type has no navigation back.
        builder.HasMany(x => x.LdapConfigurationAttributes)
            .WithOne()
            .HasForeignKey(d => d.LdapConnectionId)
            .HasConstraintName("FK_dbo.LdapConfigurationAttributes_dbo.LdapConnectionConfigurations_LdapConnectionConfigurationId")
            .OnDelete(DeleteBehavior.Cascade);

        // No foreign key is named, so EF picks one by convention.
        builder
            .HasOne(x => x.CloudLinkAgent)
            .WithMany();
        
        // For example, (dc1, 389) and (dc1, 636) can coexist, but a second row with (dc1, 389)
        // violates the index.
        builder.HasIndex(x => new {x.Server, x.Port}).IsUnique();
    }
}
