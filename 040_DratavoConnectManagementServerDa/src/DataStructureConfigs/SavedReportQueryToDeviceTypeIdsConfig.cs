/*
 * Maps the link table between saved report queries and device types for Entity Framework Core.
 * Each row is keyed by the pair of ids, and each id is a foreign key to its parent. Neither parent
 * exposes a collection of these rows, so links are only reachable from this entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryToDeviceTypeIdsConfig : IEntityTypeConfiguration<SavedReportQueryToDeviceTypeIds>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SavedReportQueryToDeviceTypeIds> builder)
        {
            // The composite key makes every query and device type pair unique, so saving the same
            // pair twice fails.
            builder.HasKey(e => new { e.SavedReportQueryId, e.DeviceTypeId }).HasName("PK_dbo.SavedReportQueryToDeviceTypeIds");

            builder.Property(e => e.SavedReportQueryId).IsRequired();

            builder.Property(e => e.DeviceTypeId).IsRequired();

            builder.HasOne(d => d.SavedReportQuery).WithMany().HasForeignKey(d => d.SavedReportQueryId).HasConstraintName("FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.SavedReportQueries_SavedReportQueryId");

            builder.HasOne(d => d.Devicetype).WithMany().HasForeignKey(d => d.DeviceTypeId).HasConstraintName("FK_dbo.SavedReportQueryToDeviceTypeIds_dbo.DeviceType_DeviceTypeId");
        }

        #endregion
    }
}
