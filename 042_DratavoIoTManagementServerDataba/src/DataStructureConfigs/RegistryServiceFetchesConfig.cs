/*
 * Maps RegistryServiceFetches for EF Core with a named key and an indexed foreign key that ties
 * each fetch row to a Rule.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class RegistryServiceFetchesConfig : IEntityTypeConfiguration<RegistryServiceFetches>
    {
        public void Configure(EntityTypeBuilder<RegistryServiceFetches> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.RegistryServiceFetches");

            builder.HasIndex(e => e.RuleId, "IX_RuleId");

            // No delete behavior is set, so EF's convention picks one from whether RuleId is
            // nullable: cascade when the key is required, client set-null when it is optional.
            builder.HasOne(d => d.Rule)
                .WithMany()
                .HasForeignKey(d => d.RuleId)
                .HasConstraintName("FK_dbo.RegistryServiceFetches_dbo.Rules_RuleId");
        }
    }
}
