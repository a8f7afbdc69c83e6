/*
 * Registers ViewActionConfigurationFileTokens as a keyless entity read from a view whose name is
 * taken from the class name through nameof.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Views;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class ViewActionConfigurationFileTokensConfig : IEntityTypeConfiguration<ViewActionConfigurationFileTokens>
{
	public void Configure(EntityTypeBuilder<ViewActionConfigurationFileTokens> builder)
	{
		// Keyless entities are not change-tracked, so they can be queried but not saved.
		_ = builder.HasNoKey()
			.ToView(nameof(ViewActionConfigurationFileTokens));
	}
}
