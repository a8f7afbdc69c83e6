/*
 * Configures the join entity that links a saved report query to groups. Each row pairs one
 * SavedReportQuery with one group through two required foreign keys, and the pair forms the key.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryToGroupIdsConfig : IEntityTypeConfiguration<SavedReportQueryToGroupIds>
    {
        public void Configure(EntityTypeBuilder<SavedReportQueryToGroupIds> builder)
        {

            // The composite key means a group can be attached to a given query only once, so
            // repeating the same pair is rejected.
            builder.HasKey(e => new { e.SavedReportQueryId, e.GroupId })
                .HasName("PK_dbo.SavedReportQueryToGroupIds");

            builder.Property(e => e.SavedReportQueryId).IsRequired();

            builder.Property(e => e.GroupId).IsRequired();

            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryToGroupIds_dbo.SavedReportQueries_SavedReportQueryId");

            // GroupId is the foreign key behind the DeviceGroup navigation, and its constraint
            // name refers to the Group table.
            builder.HasOne(d => d.DeviceGroup)
                .WithMany()
                .HasForeignKey(d => d.GroupId)
                .HasConstraintName("FK_dbo.SavedReportQueryToGroupIds_dbo.Group_GroupId");
        }
    }
}
