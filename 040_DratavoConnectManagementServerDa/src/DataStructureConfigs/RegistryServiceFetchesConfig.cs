namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;


    /// <summary>Represents the entity configuration for <see cref="RegistryServiceFetches"/>.</summary>
    public class RegistryServiceFetchesConfig : IEntityTypeConfiguration<RegistryServiceFetches>
    {
        /// <summary>Configures the entity type for <see cref="RegistryServiceFetches"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="RegistryServiceFetches"/>.</param>
        public void Configure(EntityTypeBuilder<RegistryServiceFetches> builder)
        {
            // The name must equal the existing constraint so that schema comparisons see no
            // change.
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.RegistryServiceFetches");

            builder.HasIndex(e => e.RuleId, "IX_RuleId");

            // No OnDelete is given, so EF's convention decides from whether RuleId is nullable. A
            // required key cascades deletes from Rules, while a nullable one uses ClientSetNull.
            builder.HasOne(d => d.Rule).WithMany().HasForeignKey(d => d.RuleId)
                .HasConstraintName("FK_dbo.RegistryServiceFetches_dbo.Rules_RuleId");
        }
    }
}
