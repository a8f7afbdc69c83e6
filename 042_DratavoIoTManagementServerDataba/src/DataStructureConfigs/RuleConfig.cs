/*
 * Maps the Rule entity with a named primary key and indexes on CreatedBy and RuleType. It adds
 * one-way foreign keys from CreatedBy to the user and from RuleType to a RuleTypeEnumDetails row,
 * and gives IsActive a database default.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class RuleConfig : IEntityTypeConfiguration<Rule>
    {
        public void Configure(EntityTypeBuilder<Rule> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.Rules");

            builder.HasIndex(e => e.CreatedBy, "IX_CreatedBy");

            // The SQL default of 1 only applies to rows inserted outside EF Core.
            // ValueGeneratedNever makes EF Core always send the entity's own IsActive value on
            // insert, so a false value is written as false.
            builder.Property(e => e.IsActive)
                .IsRequired()
                .HasDefaultValueSql("((1))")
                .ValueGeneratedNever();

            builder.HasOne(d => d.User)
                .WithMany()
                .HasForeignKey(d => d.CreatedBy)
                .HasConstraintName("FK_dbo.Rules_dbo.SecurityUsers_CreatedBy");

            builder.HasIndex(e => e.RuleType, "IX_RuleType");

            // RuleType is both indexed and a foreign key, so each rule must name an existing
            // RuleTypeEnumDetails row.
            builder.HasOne(d => d.RuleTypeEnumDetails)
                .WithMany()
                .HasForeignKey(d => d.RuleType)
                .HasConstraintName("FK_dbo.Rules_dbo.RuleTypeEnumDetails_RuleType");
        }
    }
}
