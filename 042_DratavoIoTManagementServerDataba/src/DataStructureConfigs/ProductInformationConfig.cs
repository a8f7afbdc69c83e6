/*
 * Maps ProductInformation to the ProductInformations table, with a named key, a 255-character Fqdn
 * column and a database default for EulaAccepted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class ProductInformationConfig : IEntityTypeConfiguration<ProductInformation>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<ProductInformation> builder)
    {
        builder.ToTable("ProductInformations");
        builder.HasKey(e => e.Id).HasName("PK_dbo.ProductInformations");

        builder.Property(e => e.Fqdn).HasMaxLength(255);
        // The SQL default applies only when EF omits EulaAccepted from an insert, which it does
        // while the property holds its CLR default.
        builder.Property(e => e.EulaAccepted).HasDefaultValueSql("((0))");
    }
}
