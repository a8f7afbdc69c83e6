/*
 * Maps InventoryDevice for Entity Framework Core with a named primary key, eleven single-column
 * indexes, length limits on its text columns, a default for ManagedIn, and foreign keys to Device
 * and ProtocolAdapter with explicit constraint names. Neither Device nor ProtocolAdapter gets a
 * collection of inventory devices, so both links are followed only from the inventory side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class InventoryDeviceConfig : IEntityTypeConfiguration<InventoryDevice>
    {
        public void Configure(EntityTypeBuilder<InventoryDevice> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryDevices");

            // Each index covers a single column and adds work to every insert and update of the
            // row; none is unique, so duplicate values such as repeated MAC addresses are allowed.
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

            // Description allows up to 1024 characters, while the other text columns below are
            // limited to 256.
            builder.Property(e => e.Description)
                .HasMaxLength(1024);

            builder.Property(e => e.DeviceName)
                .HasMaxLength(256);

            // Fixes the column name to match the property, even if the property is renamed.
            builder.Property(e => e.FirstTimeAtThisIP)
                .HasColumnName("FirstTimeAtThisIP");

            builder.Property(e => e.HostName)
                .HasMaxLength(256);

            builder.Property(e => e.Ip)
                .HasMaxLength(256);

            builder.Property(e => e.MacAddress)
                .HasMaxLength(256);

            builder.Property(e => e.Manufacturer)
                .HasMaxLength(256);

            builder.Property(e => e.Model)
                .HasMaxLength(256);

            // Rows inserted without ManagedIn get ManualAdd from the database default. Entity
            // Framework Core always writes the property's value on insert, so every value is kept.
            builder.Property(e => e.ManagedIn)
                .HasDefaultValue(InventoryDeviceMangedIn.ManualAdd)
                .ValueGeneratedNever();

            // Declares DeviceId with no extra settings, so its type and nullability come from the
            // entity class.
            builder.Property(e => e.DeviceId);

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
