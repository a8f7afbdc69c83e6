/*
 * Maps CanvasDeviceGroup as a link between canvases and device groups. Each row points to one
 * Canvas and one DeviceGroup through named foreign keys, with an index on each key column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CanvasDeviceGroupConfig : IEntityTypeConfiguration<CanvasDeviceGroup>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<CanvasDeviceGroup> builder)
        {
            builder.ToTable("CanvasDeviceGroups");

            builder.HasKey(e => e.Id).HasName("PK_dbo.CanvasDeviceGroups");

            builder.HasIndex(e => e.CanvasId, "IX_CanvasId");

            builder.HasIndex(e => e.DeviceGroupId, "IX_DeviceGroupId");

            // WithMany() without a navigation means Canvas exposes no collection of these rows,
            // and the relationship is defined only from this side. No delete behavior is set, so
            // EF Core's convention for the relationship applies; the DeviceGroup link below works
            // the same way.
            builder.HasOne(d => d.Canvas).WithMany().HasForeignKey(d => d.CanvasId)
                .HasConstraintName("FK_dbo.CanvasDeviceGroups_dbo.Canvases_CanvasId");

            builder.HasOne(d => d.DeviceGroup).WithMany().HasForeignKey(d => d.DeviceGroupId)
                .HasConstraintName("FK_dbo.CanvasDeviceGroups_dbo.DeviceGroups_DeviceGroupId");
        }

        #endregion
    }
}
