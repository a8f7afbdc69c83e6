/*
 * Maps the rule entity, covering its key and the indexes on its user and rule-type columns. It
 * also links each rule to the security users who created and last modified it and to the rule-type
 * lookup table.
 */
namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;


    /// <summary>Represents the entity configuration for <see cref="Rule"/>.</summary>
    public class RuleConfig : IEntityTypeConfiguration<Rule>
    {
        /// <summary>Configures the entity type for <see cref="Rule"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="Rule"/>.</param>
        public void Configure(EntityTypeBuilder<Rule> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.Rules");

            builder.HasIndex(e => e.CreatedBy, "IX_CreatedBy");

            builder.HasIndex(e => e.ModifiedBy, "IX_ModifiedBy");

            // ValueGeneratedNever makes EF Core always send IsActive on insert. Without it, a rule
            // saved with IsActive false would have the column left out, and the database default 1
            // would make it active.
            builder.Property(e => e.IsActive)
                .IsRequired()
                .HasDefaultValueSql("((1))")
                .ValueGeneratedNever();

            builder.HasOne(d => d.CreatedByUser)
                .WithMany()
                .HasForeignKey(d => d.CreatedBy)
                .HasConstraintName("FK_dbo.Rules_dbo.SecurityUsers_CreatedBy");

            // ModifiedBy sets NoAction explicitly. CreatedBy keeps EF Core's default delete
            // behavior, which depends on whether that key is nullable.
            builder.HasOne(d => d.ModifiedByUser)
                .WithMany()
                .HasForeignKey(d => d.ModifiedBy)
                .OnDelete(DeleteBehavior.NoAction)
                .HasConstraintName("FK_dbo.Rules_dbo.SecurityUsers_ModifiedBy");

            builder.HasIndex(e => e.RuleType, "IX_RuleType");

            // The stored RuleType value must match an Id row in RuleTypeEnumDetails, or the
            // database rejects the rule.
            builder.HasOne(d => d.RuleTypeEnumDetails)
                .WithMany()
                .HasForeignKey(d => d.RuleType)
                .HasConstraintName("FK_dbo.Rules_dbo.RuleTypeEnumDetails_RuleType");
        }
    }
}
