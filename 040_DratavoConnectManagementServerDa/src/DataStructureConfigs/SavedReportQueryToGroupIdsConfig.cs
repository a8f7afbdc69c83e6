/*
 * Maps the link table between saved report queries and device groups. Each row is keyed by the
 * pair of ids, with each id a foreign key to its parent and no collection on either parent.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryToGroupIdsConfig : IEntityTypeConfiguration<SavedReportQueryToGroupIds>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<SavedReportQueryToGroupIds> builder)
        {
            builder.HasKey(e => new { e.SavedReportQueryId, e.GroupId }).HasName("PK_dbo.SavedReportQueryToGroupIds");

            builder.Property(e => e.SavedReportQueryId).IsRequired();

            builder.Property(e => e.GroupId).IsRequired();

            // The device group navigation is tied to GroupId explicitly, because its name does not
            // match the key property for convention to pair them.
            builder.HasOne(d => d.SavedReportQuery).WithMany().HasForeignKey(d => d.SavedReportQueryId).HasConstraintName("FK_dbo.SavedReportQueryToGroupIds_dbo.SavedReportQueries_SavedReportQueryId");

            builder.HasOne(d => d.DeviceGroup).WithMany().HasForeignKey(d => d.GroupId).HasConstraintName("FK_dbo.SavedReportQueryToGroupIds_dbo.Group_GroupId");
        }

        #endregion
    }
}
