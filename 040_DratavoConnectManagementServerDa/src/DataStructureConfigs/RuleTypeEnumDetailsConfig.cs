namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;


    /// <summary>Represents the entity configuration for <see cref="RuleTypeEnumDetails"/>.</summary>
    public class RuleTypeEnumDetailsConfig : IEntityTypeConfiguration<RuleTypeEnumDetails>
    {
        /// <summary>Configures the entity type for <see cref="RuleTypeEnumDetails"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="RuleTypeEnumDetails"/>.</param>
        public void Configure(EntityTypeBuilder<RuleTypeEnumDetails> builder)
        {
            // Only the key is configured. All other columns follow EF conventions, and the
            // constraint name matches the existing primary key so the mapped table is left
            // unchanged.
            builder.HasKey(e => e.Id).HasName("PK_dbo.RuleTypeEnumDetails");
        }
    }
}
