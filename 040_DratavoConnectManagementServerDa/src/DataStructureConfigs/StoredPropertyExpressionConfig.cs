/*
 * Maps StoredPropertyExpression for Entity Framework Core: a key generated by the database, a
 * required link to StoredProperty and an unbounded nvarchar(max) column holding the expression
 * text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class StoredPropertyExpressionConfig : IEntityTypeConfiguration<StoredPropertyExpression>
    {
        public void Configure(EntityTypeBuilder<StoredPropertyExpression> builder)
        {
            builder.HasKey(expression => expression.Id);
            builder.Property(expression => expression.Id).ValueGeneratedOnAdd().IsRequired();
            builder.Property(expression => expression.StoredPropertyId).IsRequired();

            // Together with the one-to-one relation below, this unique index allows at most one
            // expression per StoredProperty, and deleting that property deletes its expression as
            // well.
            builder.HasIndex(expression => expression.StoredPropertyId).IsUnique();
            builder.HasOne<StoredProperty>().WithOne().HasForeignKey<StoredPropertyExpression>(expression => expression.StoredPropertyId)
                .OnDelete(DeleteBehavior.Cascade);

            builder.Property(expression => expression.Expression).HasColumnType("nvarchar(max)");
        }
    }
}
