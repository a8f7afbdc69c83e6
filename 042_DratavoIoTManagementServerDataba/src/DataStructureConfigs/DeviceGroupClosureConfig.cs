/*
 * Maps device group closure rows for EF Core in the DeviceGroupClosure table, one row per (Id,
 * ParentId) pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class DeviceGroupClosureConfig : IEntityTypeConfiguration<DeviceGroupClosure>
    {
        public void Configure(EntityTypeBuilder<DeviceGroupClosure> builder)
        {
            builder.HasKey(e => new { e.Id, e.ParentId })
                .HasName("PK_dbo.DeviceGroupClosure");

            builder.ToTable("DeviceGroupClosure");

            // The key is ordered Id then ParentId, so lookups by ParentId alone rely on this
            // separate index.
            builder.HasIndex(e => e.ParentId, "IX_ParentId");
        }
    }
}
