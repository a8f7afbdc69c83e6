/*
 * Maps CanvasDeviceGroups rows, each linking one Canvas to one DeviceGroup through CanvasId and
 * DeviceGroupId. Both foreign keys get an index and a fixed constraint name, and neither principal
 * exposes a collection back to these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CanvasDeviceGroupConfig : IEntityTypeConfiguration<CanvasDeviceGroup>
    {
        public void Configure(EntityTypeBuilder<CanvasDeviceGroup> builder)
        {
            builder.ToTable("CanvasDeviceGroups");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.CanvasDeviceGroups");

            builder.HasIndex(e => e.CanvasId, "IX_CanvasId");

            builder.HasIndex(e => e.DeviceGroupId, "IX_DeviceGroupId");

            // WithMany() with no argument means Canvas has no collection navigation for these
            // rows, so they are found by querying on CanvasId; the IX_CanvasId index above backs
            // that lookup.
            builder.HasOne(d => d.Canvas).WithMany()
                .HasForeignKey(d => d.CanvasId)
                .HasConstraintName("FK_dbo.CanvasDeviceGroups_dbo.Canvases_CanvasId");

            builder.HasOne(d => d.DeviceGroup).WithMany()
                .HasForeignKey(d => d.DeviceGroupId)
                .HasConstraintName("FK_dbo.CanvasDeviceGroups_dbo.DeviceGroups_DeviceGroupId");
        }
    }
}
