/*
 * Configures GraphApiClient with its key, a foreign key to IdentitySettings without navigation
 * properties and length limits on its name, reference and credential columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class GraphApiClientConfig : IEntityTypeConfiguration<GraphApiClient>
{
    public void Configure(EntityTypeBuilder<GraphApiClient> builder)
    {
        _ = builder.HasKey(x => x.Id);

        // Neither side has a navigation, so IdentitySettingsId is the only route from a client to
        // its settings row.
        _ = builder.HasOne<IdentitySettings>()
            .WithMany()
            .HasForeignKey(x => x.IdentitySettingsId);

        _ = builder.Property(e => e.Name).HasMaxLength(256);
        _ = builder.Property(e => e.ReferenceId).HasMaxLength(128);
        _ = builder.Property(e => e.ClientId).HasMaxLength(128);
        // These columns hold at most 128 characters, and longer client, secret or tenant values do
        // not fit.
        _ = builder.Property(e => e.ClientSecret).HasMaxLength(128);
        _ = builder.Property(e => e.TenantId).HasMaxLength(128);
    }
}
