using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

/// <summary>
/// Configuration for the cloud link agent entity.
/// </summary>
public class CloudLinkAgentConfig : IEntityTypeConfiguration<CloudLinkAgent>
{
    /// <summary>
    /// Configures the cloud link agent entity.
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<CloudLinkAgent> builder)
    {
        builder.HasKey(e => e.Id);

        // No inverse or key is named, so EF Core picks the foreign key for ApiClient by
        // convention.
        builder.HasOne(e => e.ApiClient);

        // IsActive is ignored, so it is never stored or queried and any value set on it is lost on
        // reload.
        builder.Ignore(e => e.IsActive);
    }
}
