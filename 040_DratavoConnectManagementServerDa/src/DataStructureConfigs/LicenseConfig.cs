/*
 * Configures the license entity's primary key name and column lengths for EF Core. ActivationId
 * gets a SQL default of 0, which the database fills in when an insert leaves the column out. The
 * table name comes from EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class LicenseConfig : IEntityTypeConfiguration<License>
    {
        #region IEntityTypeConfiguration<License> Members

        public void Configure(EntityTypeBuilder<License> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.Licenses");
            builder.Property(e => e.Key).HasMaxLength(256);
            builder.Property(e => e.ActivationId).HasDefaultValueSql("((0))");
            builder.Property(e => e.SFAssetReferenceId).HasMaxLength(80);
        }

        #endregion
    }
}
