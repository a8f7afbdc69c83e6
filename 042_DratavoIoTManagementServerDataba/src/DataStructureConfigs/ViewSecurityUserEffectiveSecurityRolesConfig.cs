/*
 * Maps ViewSecurityUserEffectiveSecurityRole as a keyless, query-only entity read from the
 * ViewSecurityUserEffectiveSecurityRoles view, so EF Core never tracks or saves its rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Views;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class ViewSecurityUserEffectiveSecurityRolesConfig : IEntityTypeConfiguration<ViewSecurityUserEffectiveSecurityRole>
{
    public void Configure(EntityTypeBuilder<ViewSecurityUserEffectiveSecurityRole> builder)
    {
        _ = builder.HasNoKey()
            .ToView("ViewSecurityUserEffectiveSecurityRoles");
    }
}
