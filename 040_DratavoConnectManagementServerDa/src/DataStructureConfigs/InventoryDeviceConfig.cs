/*
 * Maps InventoryDevice for Entity Framework Core with a named primary key, a named single-column
 * index on each field used for lookup or sorting, length limits on the text columns and a default
 * for ManagedIn. It also sets two foreign keys, to Devices and to ProtocolAdapters, neither with a
 * collection on the other side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class InventoryDeviceConfig : IEntityTypeConfiguration<InventoryDevice> {
        public void Configure(EntityTypeBuilder<InventoryDevice> builder) {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryDevices");

            // Each index gets an explicit name, so EF uses it instead of generating one from the
            // table and column.
            builder.HasIndex(e => e.DeviceName, "IX_DeviceName");

            builder.HasIndex(e => e.FirstSeenTime, "IX_FirstSeenTime");

            builder.HasIndex(e => e.FirstTimeAtThisIP, "IX_FirstTimeAtThisIP");

            builder.HasIndex(e => e.HostName, "IX_HostName");

            builder.HasIndex(e => e.Ip, "IX_Ip");

            builder.HasIndex(e => e.LastSeenTime, "IX_LastSeenTime");

            builder.HasIndex(e => e.LastUpdatedTime, "IX_LastUpdatedTime");

            builder.HasIndex(e => e.MacAddress, "IX_MacAddress");

            builder.HasIndex(e => e.Manufacturer, "IX_Manufacturer");

            builder.HasIndex(e => e.Model, "IX_Model");

            builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

            // These lengths bound the string columns: 1024 characters for the description and 256
            // for the name, host, address, manufacturer and model columns below.
            builder.Property(e => e.Description).HasMaxLength(1024);

            builder.Property(e => e.DeviceName).HasMaxLength(256);

            builder.Property(e => e.FirstTimeAtThisIP)
                .HasColumnName("FirstTimeAtThisIP");

            builder.Property(e => e.HostName).HasMaxLength(256);

            builder.Property(e => e.Ip).HasMaxLength(256);

            builder.Property(e => e.MacAddress).HasMaxLength(256);

            builder.Property(e => e.Manufacturer).HasMaxLength(256);

            builder.Property(e => e.Model).HasMaxLength(256);

            // EF gives the column a store default of InventoryDeviceMangedIn.None, which applies
            // when an insert supplies no value.
            builder.Property(e => e.ManagedIn)
                .HasDefaultValue(InventoryDeviceMangedIn.None);

            // Listed without options, so it keeps its conventional mapping; it serves as the
            // foreign key of the Device relationship below.
            builder.Property(e => e.DeviceId);

            // WithMany() with no argument means Device has no navigation back to its inventory
            // devices.
            builder.HasOne(d => d.Device)
                .WithMany()
                .HasForeignKey(d => d.DeviceId)
                .HasConstraintName("FK_dbo.InventoryDevices_dbo.Devices_DeviceId");

            builder.HasOne(d => d.ProtocolAdapter)
                .WithMany()
                .HasForeignKey(d => d.ProtocolAdapterId)
                .HasConstraintName("FK_dbo.InventoryDevices_dbo.ProtocolAdapters_ProtocolAdapterId");
        }
    }
}
