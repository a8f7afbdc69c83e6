/*
 * Maps the product information entity to its table with a named primary key and caps Fqdn at 255
 * characters. EulaAccepted gets a SQL default of 0, so a row inserted without that value starts at
 * 0.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ProductInformationConfig : IEntityTypeConfiguration<ProductInformation>
    {
        #region IEntityTypeConfiguration<ProductInformation> Members

        public void Configure(EntityTypeBuilder<ProductInformation> builder)
        {
            builder.ToTable("ProductInformations");
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProductInformations");
            builder.Property(e => e.Fqdn).HasMaxLength(255);
            builder.Property(e => e.EulaAccepted).HasDefaultValueSql("((0))");
        }

        #endregion
    }
}
