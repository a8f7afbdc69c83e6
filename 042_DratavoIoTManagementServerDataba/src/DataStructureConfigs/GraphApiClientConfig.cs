/*
 * Maps GraphApiClient with key Id, a foreign key IdentitySettingsId pointing to IdentitySettings,
 * and length limits on its text columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class GraphApiClientConfig : IEntityTypeConfiguration<GraphApiClient>
    {
        public void Configure(EntityTypeBuilder<GraphApiClient> builder)
        {
            builder.HasKey(x => x.Id);

            // This relationship has no navigation on either side, so GraphApiClient holds only the
            // IdentitySettingsId value and IdentitySettings keeps no list of clients; whether a
            // client must have settings depends on whether IdentitySettingsId is nullable.
            builder.HasOne<IdentitySettings>()
                   .WithMany()
                   .HasForeignKey(x => x.IdentitySettingsId);

            builder.Property(e => e.Name)
                   .HasMaxLength(256);

            builder.Property(e => e.ReferenceId)
                   .HasMaxLength(128);

            builder.Property(e => e.ClientId)
                   .HasMaxLength(128);

            builder.Property(e => e.ClientSecret)
                   .HasMaxLength(128);

            builder.Property(e => e.TenantId)
                   .HasMaxLength(128);
        }
    }
}
