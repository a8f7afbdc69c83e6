/*
 * Maps ViewActionConfigurationFileTokens as a keyless entity over the view of that name; keyless
 * entities are never change-tracked, so rows can be queried but not saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Views;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ViewActionConfigurationFileTokensConfig : IEntityTypeConfiguration<ViewActionConfigurationFileTokens>
    {
        public void Configure(EntityTypeBuilder<ViewActionConfigurationFileTokens> builder)
        {
            builder.HasNoKey().ToView("ViewActionConfigurationFileTokens");

        }       
    }
}
