/*
 * Gives RuleTypeEnumDetails a primary key on Id named PK_dbo.RuleTypeEnumDetails, which the
 * RuleType foreign key on Rule points at. All other column settings follow EF Core conventions.
 */
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class RuleTypeEnumDetailsConfig : IEntityTypeConfiguration<RuleTypeEnumDetails>
    {
        public void Configure(EntityTypeBuilder<RuleTypeEnumDetails> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.RuleTypeEnumDetails");
        }
    }
}
