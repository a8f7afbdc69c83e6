/*
 * Reads the ViewSecurityUserEffectiveSecurityRoles view into keyless
 * ViewSecurityUserEffectiveSecurityRole entities; because no key is defined, EF Core cannot track,
 * identify or save individual rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Views;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ViewSecurityUserEffectiveSecurityRolesConfig : IEntityTypeConfiguration<ViewSecurityUserEffectiveSecurityRole>
    {
        public void Configure(EntityTypeBuilder<ViewSecurityUserEffectiveSecurityRole> builder)
        {
            builder.HasNoKey().ToView("ViewSecurityUserEffectiveSecurityRoles");
              
        }       
    }
}
