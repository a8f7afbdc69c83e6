/*
 * Maps AutoNameIncrementer for EF Core with an Id primary key under an explicit constraint name
 * and a length limit on Name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class AutoNameIncrementerConfig : IEntityTypeConfiguration<AutoNameIncrementer>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<AutoNameIncrementer> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.AutoNameIncrementers");

            // The Name column holds at most 90 characters, so longer values cannot be stored.
            builder.Property(e => e.Name).HasMaxLength(90);
        }

        #endregion
    }
}
