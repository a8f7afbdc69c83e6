/*
 * Maps the agent entity for EF Core, with Id as the key, a reference to its API client, and no
 * column for IsActive.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CloudLinkAgentConfig : IEntityTypeConfiguration<CloudLinkAgent>
    {
        public void Configure(EntityTypeBuilder<CloudLinkAgent> builder)
        {
            builder.HasKey(e => e.Id);

            builder.HasOne(d => d.ApiClient);

            // IsActive has no column, so a LINQ query that filters on it cannot be translated to
            // SQL.
            builder.Ignore(e => e.IsActive);
        }
    }
}
