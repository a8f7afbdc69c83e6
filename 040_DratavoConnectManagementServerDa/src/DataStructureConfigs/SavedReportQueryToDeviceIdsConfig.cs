/*
 * Maps the join rows that tie a saved report query to the devices it covers. Each row holds one
 * query Id and one device Id. The pair forms the key, and each half is also a foreign key to its
 * own table.
 */
namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.Reports;


    /// <summary>Represents the entity configuration for <see cref="SavedReportQueryToDeviceIds"/>.</summary>
    public class SavedReportQueryToDeviceIdsConfig : IEntityTypeConfiguration<SavedReportQueryToDeviceIds>
    {
        /// <summary>Configures the entity type for <see cref="SavedReportQueryToDeviceIds"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="SavedReportQueryToDeviceIds"/>.</param>
        public void Configure(EntityTypeBuilder<SavedReportQueryToDeviceIds> builder)
        {
            // With the composite key, a device can appear only once per query. For example, adding
            // device 7 to query 3 a second time breaks the key. The key columns run query first,
            // then device.
            builder.HasKey(e => new { e.SavedReportQueryId, e.DeviceId })
                .HasName("PK_dbo.SavedReportQueryToDeviceIds");

            builder.Property(e => e.SavedReportQueryId)
                .IsRequired();

            builder.Property(e => e.DeviceId)
                .IsRequired();

            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceIds_dbo.SavedReportQueries_SavedReportQueryId");

            // WithMany gets no navigation here, so neither Device nor SavedReportQuery has a
            // collection back to these rows.
            builder.HasOne(d => d.Device)
                .WithMany()
                .HasForeignKey(d => d.DeviceId)
                .HasConstraintName("FK_dbo.SavedReportQueryToDeviceIds_dbo.Device_DeviceId");
        }
    }
}
