/*
 * Maps AutoNameIncrementer for EF Core with a named primary key on Id and a 90-character limit on
 * Name, which EF Core turns into the column's length.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class AutoNameIncrementerConfig : IEntityTypeConfiguration<AutoNameIncrementer>
    {
        public void Configure(EntityTypeBuilder<AutoNameIncrementer> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.AutoNameIncrementers");

            builder.Property(e => e.Name).HasMaxLength(90);
        }
    }
}
