using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ApiClientConfig : IEntityTypeConfiguration<ApiClient>
    {
        public void Configure(EntityTypeBuilder<ApiClient> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ApiClients");
            // Description, ClientId and ClientSecret are each capped at 100 characters, and longer
            // values fail when saved.
            builder.Property(e => e.Description).HasMaxLength(100);
            builder.Property(e => e.ClientId).HasMaxLength(100);
            builder.Property(e => e.ClientSecret).HasMaxLength(100);
            // Rows inserted without IsEditable get false.
            builder.Property(e => e.IsEditable).HasDefaultValue(false);
        }
    }
}
